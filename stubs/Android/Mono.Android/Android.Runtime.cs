// Stand-in for Mono.Android: Android.Runtime (JNI handle ownership and the attributes).
using System;

namespace Android.Runtime
{
    /// <summary>Names the generated Resource class of an assembly (Resource.designer.cs).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public bool IsApplication { get; set; }

        public string FullName { get; }
    }

    public class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
