// Stand-in for Mono.Android: Android.App (Application, Activity, Service, PendingIntent, Notification, AlertDialog, attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr handle, JniHandleOwnership transfer) { }
        public virtual void OnCreate() { }
    }

    internal enum LifecycleState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

    public class Activity : ContextWrapper
    {
        internal LifecycleState State;
        FrameLayout contentRoot;

        public Activity() { }
        public Activity(IntPtr handle, JniHandleOwnership transfer) { }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == LifecycleState.Destroyed;
        public string Title { get; set; }
        public Application Application => Platform.Application;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        /// <summary>The window's root holding the content view (id android.R.id.content).</summary>
        public ViewGroup ContentRoot => contentRoot ??= new FrameLayout(this) { Id = Platform.ContentId };

        /// <summary>The last (enter, exit) animations asked for.</summary>
        public (int Enter, int Exit) PendingTransition { get; private set; }

        /// <summary>
        /// These base methods do nothing, and the Perform methods never check that an override
        /// called them. Android throws SuperNotCalledException when an activity's OnCreate,
        /// OnResume or similar skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        internal void PerformCreate(Bundle state) { State = LifecycleState.Created; OnCreate(state); }
        internal void PerformStart() { State = LifecycleState.Started; OnStart(); }
        internal void PerformResume() { State = LifecycleState.Resumed; OnResume(); }
        internal void PerformPause() { State = LifecycleState.Paused; OnPause(); }
        internal void PerformStop() { State = LifecycleState.Stopped; OnStop(); }
        internal void PerformDestroy() { State = LifecycleState.Destroyed; OnDestroy(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public virtual void SetContentView(int layoutResID)
        {
            ContentRoot.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, ContentRoot, true);
        }

        public virtual void SetContentView(View view)
        {
            ContentRoot.RemoveAllViews();
            ContentRoot.AddView(view);
        }

        public View FindViewById(int id) => ContentRoot.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void Finish() => Platform.FinishActivity(this);
        public virtual void OnBackPressed() => Finish();
        public void OverridePendingTransition(int enterAnim, int exitAnim) => PendingTransition = (enterAnim, exitAnim);

        /// <summary>Layout hook: called by LayoutInflater for a &lt;fragment&gt; element; returns the fragment's view.</summary>
        protected internal virtual View OnCreateFragmentView(string className, int id, ViewGroup parent) => null;

        public override string ToString() => GetType().Name;
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        internal bool Created, Started, Destroyed;
        internal IBinder Binder;
        internal readonly List<IServiceConnection> Connections = new List<IServiceConnection>();

        protected Service() { }
        protected Service(IntPtr handle, JniHandleOwnership transfer) { }

        public Application Application => Platform.Application;
        public bool IsDestroyed => Destroyed;
        public bool IsForeground { get; private set; }
        public int ForegroundId { get; private set; }

        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);

        public void StartForeground(int id, Notification notification)
        {
            IsForeground = true;
            ForegroundId = id;
            Platform.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            IsForeground = false;
            if (removeNotification) Platform.CancelNotification(ForegroundId);
        }

        public void StopSelf() => Platform.StopService(this);
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000, OneShot = 0x40000000, Immutable = 0x04000000 }

    /// <summary>An intent to be sent later (by a notification, a media button, the device).</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        public enum Kind { Activity, Broadcast, Service }

        public Kind Target { get; }
        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        /// <summary>
        /// Flags is only stored: every factory call makes a new object and nothing reads Flags.
        /// Android hands back the existing pending intent for an equal request and uses
        /// UpdateCurrent, CancelCurrent or OneShot to decide its extras and lifetime.
        /// </summary>
        public PendingIntentFlags Flags { get; }

        PendingIntent(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Target = kind; Context = context; RequestCode = requestCode; Intent = intent; Flags = flags;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Activity, context, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Broadcast, context, requestCode, intent, flags);

        public void Send()
        {
            var from = (Context)Platform.Application ?? Context;
            switch (Target)
            {
                case Kind.Activity: Platform.StartActivity(from, new Intent(Intent).AddFlags(ActivityFlags.NewTask)); break;
                case Kind.Broadcast: Platform.SendBroadcast(new Intent(Intent)); break;
                case Kind.Service: Platform.StartService(from, new Intent(Intent)); break;
            }
        }

        public override string ToString() => "PendingIntent{" + Target + " " + Intent + "}";
    }

    /// <summary>What a notification shows; NotificationCompat.Builder.Build() fills it.</summary>
    public class Notification : Java.Lang.Object
    {
        public string Title, Text, SubText, ChannelId;
        public int SmallIcon;
        public PendingIntent ContentIntent, DeleteIntent;
        public bool Ongoing;
        public List<(int Icon, string Title, PendingIntent Intent)> Actions = new List<(int Icon, string Title, PendingIntent Intent)>();
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        /// <summary>
        /// A channel whose id is already present is replaced whole. On Android, creating an
        /// existing channel again keeps its settings and updates only its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Platform.Notify(id, notification);
        public void Cancel(int id) => Platform.CancelNotification(id);
        public void CancelAll() => Platform.CancelAllNotifications();
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly Platform.ShownDialog shown;
        internal AlertDialog(Platform.ShownDialog shown) { this.shown = shown; }

        public void Show() => Platform.ShowDialog(shown);
        public void Dismiss() => shown.Dismiss();

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            readonly List<(string, EventHandler<DialogClickEventArgs>, int)> buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

            public Builder(Context context) { this.context = context; }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            /// <summary>
            /// Each call appends a button, so setting the positive button twice gives two. On
            /// Android the later call replaces the earlier. The -1 and -2 are passed on as the
            /// clicked button's which value.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons.Add((text, handler, -1)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons.Add((text, handler, -2)); return this; }

            public AlertDialog Create()
            {
                var shown = new Platform.ShownDialog { Title = title, Message = message };
                var dialog = new AlertDialog(shown);
                foreach (var (text, handler, which) in buttons)
                    shown.Buttons.Add((text, () => { shown.Dismiss(); handler?.Invoke(dialog, new DialogClickEventArgs(which)); }));
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>The framework fragment (only subclassed; never hosted by the app).</summary>
    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions ?? new string[0]; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public int Priority { get; set; }
    }
}
