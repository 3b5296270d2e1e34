// Stand-in for Mono.Android: Android.Content (Context, Intent, receivers, services, shared preferences).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum Bind { None = 0, AutoCreate = 1 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, SingleTop = 0x20000000, ReorderToFront = 0x00020000 }

    /// <summary>The app's view of the device; everything it asks for goes to <see cref="Platform"/>.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";

        /// <summary>
        /// When no application is set, this returns the context itself.
        /// </summary>
        public virtual Context ApplicationContext => (Context)Platform.Application ?? this;
        public virtual string PackageName => Platform.PackageName;
        public virtual Resources Resources => Resources.Instance;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Java.Lang.Object GetSystemService(string name) => Platform.GetSystemService(name);
        public string GetString(int resId) => Platform.GetString(resId);

        public virtual void StartActivity(Intent intent) => Platform.StartActivity(this, intent);
        public virtual ComponentName StartService(Intent service) => Platform.StartService(this, service);
        public virtual bool StopService(Intent service) => Platform.StopService(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Platform.BindService(this, service, conn, flags);
        public virtual void UnbindService(IServiceConnection conn) => Platform.UnbindService(conn);
        public virtual void SendBroadcast(Intent intent) => Platform.SendBroadcast(intent);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Platform.RegisterReceiver(this, receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Platform.UnregisterReceiver(receiver);
        /// <summary>
        /// The mode argument is ignored here, and every call with the same name reaches the same
        /// in-memory store.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Platform.GetSharedPreferences(name);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
    }

    public class ComponentName : Java.Lang.Object
    {
        public string PackageName { get; }
        public string ClassName { get; }
        public Type Type { get; }

        public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg?.PackageName ?? Platform.PackageName, cls?.Type) { }
        public ComponentName(string pkg, Type type) { PackageName = pkg; Type = type; ClassName = type?.FullName; }

        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIndex = "android.intent.extra.INDEX";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// Unlike Android, this sets Package to the context's package name. Android only sets the
        /// component here and leaves the package null.
        /// </summary>
        public Intent(Context packageContext, System.Type type) { ComponentType = type; Package = packageContext?.PackageName; }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Package = other.Package; Flags = other.Flags;
            ComponentType = other.ComponentType; Categories.AddRange(other.Categories);
            if (other.extras != null) extras = new Bundle(other.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new List<string>();

        /// <summary>The app class this intent names (set by Intent(Context, Type)).</summary>
        public System.Type ComponentType { get; set; }

        /// <summary>The extras, or null when none were put.</summary>
        public Bundle Extras => extras;

        Intent Put(string name, object value) { (extras ??= new Bundle()).Values[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public string GetStringExtra(string name) => extras?.Get(name) as string;
        public int GetIntExtra(string name, int defaultValue) => extras?.Get(name) is int i ? i : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.Get(name) as Java.Lang.Object;
        public void RemoveExtra(string name) => extras?.Values.Remove(name);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        /// <summary>
        /// AddFlags ORs the new bits into the existing ones, while SetFlags replaces them all. For
        /// example, NewTask followed by AddFlags(ClearTop) gives 0x14000000.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        /// <summary>
        /// Categories is a list here, so adding the same category twice keeps both entries. On
        /// Android the categories form a set and a duplicate is dropped.
        /// </summary>
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// The output differs from Android's: the stub prints the contents of the extras where
        /// Android prints "(has extras)". It also leaves out the flags and categories, and shows
        /// cmp as the type's full name.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.FullName);
            if (extras != null) parts.Add("extras=" + extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions { get; } = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { Actions.Add(action); }
        /// <summary>
        /// Duplicate actions are kept here, unlike Android, which adds an action only if it is not
        /// already present.
        /// </summary>
        public void AddAction(string action) => Actions.Add(action);
        public bool HasAction(string action) => Actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        void Apply();
        bool Commit();
    }

    /// <summary>One named preferences file, kept in memory for the device's life.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly object gate = new object();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A stored value of another type gives the default here. Android throws a
        /// ClassCastException instead, for example when GetInt is called on a key that holds a
        /// string.
        /// </summary>
        T Get<T>(string key, T def) { lock (gate) return values.TryGetValue(key, out var v) && v is T t ? t : def; }
        public string GetString(string key, string defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Add(Action<Dictionary<string, object>> change) { changes.Add(change); return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Add(d => { if (value == null) d.Remove(key); else d[key] = value; });
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Add(d => d[key] = value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Add(d => d[key] = value);
            /// <summary>
            /// Apply runs Commit at once, and Commit always returns true. Nothing is written to
            /// disk, so the values last only as long as this object.
            /// </summary>
            public void Apply() => Commit();
            public bool Commit()
            {
                lock (prefs.gate) foreach (var c in changes) c(prefs.values);
                changes.Clear();
                return true;
            }
        }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ClipData : Java.Lang.Object
    {
        public string Label { get; }
        public string Text { get; }
        ClipData(string label, string text) { Label = label; Text = text; }
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; }
        public DialogClickEventArgs(int which) { Which = which; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public string GetString(int id) => Platform.GetString(id);
        public int GetColor(int id) => Platform.GetColor(id);
        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// This derives from System.Exception, unlike Android's version, which is a
        /// RuntimeException. So a catch of Java.Lang.RuntimeException will not catch it here.
        /// </summary>
        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// The configuration and display metrics are fixed values here, not read from any device.
        /// </summary>
        public int SmallestScreenWidthDp { get; set; } = 360;
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public string Directory => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
        /// <summary>
        /// Files are read from an Assets folder beside the app's base directory. A missing file
        /// throws System.IO.FileNotFoundException, not a Java.IO exception.
        /// </summary>
        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(Directory, fileName));
    }

    public class ColorStateList : Java.Lang.Object
    {
        public int DefaultColor { get; }
        public ColorStateList(int defaultColor) { DefaultColor = defaultColor; }
        public static ColorStateList ValueOf(int color) => new ColorStateList(color);
    }
}
