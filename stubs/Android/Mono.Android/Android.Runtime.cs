// Stand-in for Mono.Android: Android.Runtime (JNI handle ownership; the attributes live in Runtime.cs).
namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
