// Stand-in for the Android OS behind Mono.Android: the process and device state (activity stack, services,
// receivers, screen items, resources, network) that Android.App.Platform keeps for the stand-in types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class Platform
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        /// <summary>android.R.id.content, the id of every activity's root.</summary>
        public const int ContentId = 0x01020002;

        // ---------------------------------------------------------------- process
        static Assembly appAssembly;

        public static Application Application { get; set; }
        public static string PackageName { get; set; } = "com.taldania.android";
        public static string AndroidId { get; set; } = "5a1d0c3b9e7f2468";

        /// <summary>The app's assembly: the one holding the [Application] class / the generated Resource class.</summary>
        public static Assembly AppAssembly
        {
            get => appAssembly ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
                a.GetCustomAttributes<Android.Runtime.ResourceDesignerAttribute>().Any(r => r.IsApplication));
            set { appAssembly = value; resourceIds = null; }
        }

        static IEnumerable<Type> AppTypes
        {
            get
            {
                if (AppAssembly == null) return Enumerable.Empty<Type>();
                try { return AppAssembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            }
        }

        // ---------------------------------------------------------------- activities
        static readonly List<Activity> activities = new List<Activity>();
        static readonly Queue<Action> transitions = new Queue<Action>();
        static bool inTransition;

        public static IReadOnlyList<Activity> Activities => activities;
        public static Activity TopActivity => activities.LastOrDefault();
        /// <summary>Intents no app activity took (browser, mail, share...).</summary>
        public static List<Intent> OpenedOutside { get; } = new List<Intent>();

        /// <summary>Lifecycle changes run one after another: one asked for during another runs when that one ends;
        /// one asked for from a thread-pool thread is posted to the main looper.</summary>
        static void Transition(Action action)
        {
            // Lifecycle calls run synchronously on the calling thread, so StartActivity returns
            // only after the new activity is resumed. Android queues the launch and returns at
            // once.
            if (Thread.CurrentThread.IsThreadPoolThread && !Looper.MainLooper.IsRunningHere)
            {
                Looper.MainLooper.Post(() => Transition(action));
                return;
            }
            transitions.Enqueue(action);
            if (inTransition) return;
            inTransition = true;
            try { while (transitions.Count > 0) transitions.Dequeue()(); }
            finally { inTransition = false; transitions.Clear(); }
        }

        public static Type ResolveActivity(Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType)) return intent.ComponentType;
            if (intent.ComponentType != null) return null;
            return AppTypes.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));
        }

        static bool Matches(IntentFilterAttribute f, Intent intent)
        {
            if (intent.Action == null || !f.Actions.Contains(intent.Action)) return false;
            // Only the action and the scheme, host and path prefix are compared. Categories and
            // MIME types are not checked, unlike Android's intent resolution.
            if (f.DataScheme == null && f.DataHost == null && f.DataPathPrefix == null) return intent.Data == null || intent.Action != Intent.ActionView;
            var data = intent.Data;
            if (data == null) return false;
            if (f.DataScheme != null && !string.Equals(f.DataScheme, data.Scheme, StringComparison.OrdinalIgnoreCase)) return false;
            if (f.DataHost != null && !string.Equals(f.DataHost, data.Host, StringComparison.OrdinalIgnoreCase)) return false;
            if (f.DataPathPrefix != null && !(data.Path ?? "").StartsWith(f.DataPathPrefix)) return false;
            return true;
        }

        public static void StartActivity(Context from, Intent intent)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            var type = ResolveActivity(intent);
            if (type == null)
            {
                if (intent.ComponentType != null) throw new ActivityNotFoundException("No Activity found to handle " + intent);
                // An implicit intent that no app activity takes is recorded instead of opened,
                // where Android hands it to another installed app or throws
                // ActivityNotFoundException.
                lock (OpenedOutside) OpenedOutside.Add(intent);
                return;
            }
            Transition(() => Launch(type, intent));
        }

        static void Launch(Type type, Intent intent)
        {
            var below = TopActivity;
            // ReorderToFront is the only launch flag honoured. Flags such as ClearTop or NewTask,
            // and the activity's launch mode, are ignored, so every other launch adds a new
            // instance.
            if ((intent.Flags & ActivityFlags.ReorderToFront) != 0 && activities.FirstOrDefault(a => a.GetType() == type) is Activity existing)
            {
                if (existing == below) { existing.PerformNewIntent(intent); return; }
                if (below?.State == LifecycleState.Resumed) below.PerformPause();
                activities.Remove(existing);
                activities.Add(existing);
                existing.PerformNewIntent(intent);
                existing.PerformStart();
                existing.PerformResume();
                if (below != null && below.State == LifecycleState.Paused) below.PerformStop();
                return;
            }
            if (below?.State == LifecycleState.Resumed) below.PerformPause();
            var activity = (Activity)Create(type);
            activity.Intent = intent;
            activities.Add(activity);
            // Creation always gets a null bundle, so activities are never recreated from saved
            // state here.
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (below != null && below.State == LifecycleState.Paused) below.PerformStop();
        }

        internal static void FinishActivity(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Transition(() =>
            {
                if (!activities.Contains(activity)) return;
                var wasTop = activity == TopActivity;
                if (activity.State == LifecycleState.Resumed) activity.PerformPause();
                if (activity.State == LifecycleState.Started || activity.State == LifecycleState.Paused) activity.PerformStop();
                activity.PerformDestroy();
                activities.Remove(activity);
                var top = TopActivity;
                if (wasTop && top != null && top.State != LifecycleState.Resumed)
                {
                    if (top.State != LifecycleState.Started && top.State != LifecycleState.Paused) top.PerformStart();
                    top.PerformResume();
                }
            });
        }

        /// <summary>The back key: the top activity's OnBackPressed.</summary>
        public static void Back() => TopActivity?.OnBackPressed();

        static object Create(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            // A type with only the (IntPtr, JniHandleOwnership) constructor gets IntPtr.Zero as
            // its handle, where the Android runtime passes the real Java peer.
            if (ctor != null) return ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            throw new MissingMethodException(type.FullName + " has no constructor the platform can call");
        }

        /// <summary>The app's private files folder (Android's Context.FilesDir, where Xamarin puts the Personal folder),
        /// kept between runs as on a phone. .NET on Linux reads the Personal folder from XDG_DOCUMENTS_DIR.</summary>
        public static string FilesDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "files");

        /// <summary>Creates the app's [Application] class (or a plain Application) and runs its OnCreate.</summary>
        public static Application StartApplication()
        {
            WebRequest.RegisterPrefix("http://", new WebRequests());
            WebRequest.RegisterPrefix("https://", new WebRequests());
            Directory.CreateDirectory(FilesDirectory);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(FilesDirectory));
            var type = AppTypes.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            Application = type != null ? (Application)Create(type) : new Application();
            Application.OnCreate();
            return Application;
        }

        /// <summary>The app's MainLauncher activity.</summary>
        public static Type MainLauncher => AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        // ---------------------------------------------------------------- services
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static int startId;

        public static Service FindService(Type type) => services.TryGetValue(type, out var s) ? s : null;

        static Type ResolveService(Intent intent)
        {
            if (intent.ComponentType != null) return typeof(Service).IsAssignableFrom(intent.ComponentType) ? intent.ComponentType : null;
            return AppTypes.FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
        }

        static Service EnsureService(Type type)
        {
            if (services.TryGetValue(type, out var service)) return service;
            service = (Service)Create(type);
            services[type] = service;
            service.Created = true;
            service.OnCreate();
            return service;
        }

        public static ComponentName StartService(Context from, Intent intent)
        {
            var type = ResolveService(intent);
            if (type == null) return null;
            var service = EnsureService(type);
            service.Started = true;
            // OnStartCommand runs synchronously on the caller's thread and its return value is
            // ignored, so no sticky restart happens. Android delivers the call later on the main
            // thread.
            service.OnStartCommand(intent, StartCommandFlags.None, ++startId);
            return new ComponentName(PackageName, type);
        }

        public static bool BindService(Context from, Intent intent, IServiceConnection conn, Bind flags)
        {
            var type = ResolveService(intent);
            if (type == null) return false;
            var service = (flags & Bind.AutoCreate) != 0 ? EnsureService(type) : FindService(type);
            if (service == null) return false;
            service.Binder ??= service.OnBind(intent);
            if (!service.Connections.Contains(conn)) service.Connections.Add(conn);
            var binder = service.Binder;
            var name = new ComponentName(PackageName, type);
            Looper.MainLooper.Post(() => conn.OnServiceConnected(name, binder));
            return true;
        }

        public static void UnbindService(IServiceConnection conn)
        {
            foreach (var service in services.Values.Where(s => s.Connections.Contains(conn)).ToList())
            {
                service.Connections.Remove(conn);
                // OnUnbind is not called when the last client leaves, unlike Android.
                if (service.Connections.Count == 0 && !service.Started) DestroyService(service);
            }
        }

        public static bool StopService(Intent intent)
        {
            var type = ResolveService(intent);
            var service = type != null ? FindService(type) : null;
            if (service == null) return false;
            StopService(service);
            return true;
        }

        internal static void StopService(Service service)
        {
            service.Started = false;
            if (service.Connections.Count == 0) DestroyService(service);
        }

        static void DestroyService(Service service)
        {
            if (!services.Remove(service.GetType())) return;
            service.Destroyed = true;
            service.OnDestroy();
        }

        // ---------------------------------------------------------------- broadcasts
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

        public static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter, context));
            // This always returns null because no sticky broadcasts are kept, whereas Android
            // returns the last sticky intent matching the filter.
            return null;
        }

        public static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        public static bool IsRegistered(BroadcastReceiver receiver) { lock (receivers) return receivers.Any(r => r.Receiver == receiver); }

        /// <summary>Delivers the intent on the main looper to the registered receivers whose filter has its action,
        /// and to the app's [BroadcastReceiver] classes named by it or with a matching [IntentFilter].</summary>
        public static void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, Context Context, bool Registered)> targets;
            // Registered receivers are matched on the action alone; the filter's categories and
            // data are not compared.
            lock (receivers)
                targets = receivers.Where(r => intent.ComponentType == null && r.Filter.HasAction(intent.Action))
                                   .Select(r => (r.Receiver, r.Context, true)).ToList();
            var declared = AppTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract &&
                (intent.ComponentType == t ||
                 (intent.ComponentType == null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))));
            foreach (var t in declared) targets.Add(((BroadcastReceiver)Create(t), Application, false));
            foreach (var target in targets)
                Looper.MainLooper.Post(() =>
                {
                    // a receiver unregistered before delivery gets nothing
                    if (target.Registered && !IsRegistered(target.Receiver)) return;
                    target.Receiver.OnReceive(target.Context ?? Application, intent);
                });
        }

        // ---------------------------------------------------------------- system services
        public static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.AudioService: return Android.Media.AudioManager.Instance;
                case Context.ConnectivityService: return Android.Net.ConnectivityManager.Instance;
                case Context.NotificationService: return NotificationManager.Instance;
                // Only these three services exist here. Every other name gives null, while Android
                // returns a manager for many more.
                default: return null;
            }
        }

        // ---------------------------------------------------------------- network
        public enum Network { None, Wifi, Cell }

        public static Network CurrentNetwork { get; private set; } = Network.Wifi;

        /// <summary>Changes the network and broadcasts the connectivity action.</summary>
        public static void SetNetwork(Network network)
        {
            if (CurrentNetwork == network) return;
            CurrentNetwork = network;
            SendBroadcast(new Intent(Android.Net.ConnectivityManager.ConnectivityAction));
        }

        /// <summary>A connection opened while the phone has no network fails, as on a phone.</summary>
        static void ThrowIfNoNetwork()
        {
            // Only HttpHandler and the registered WebRequest prefixes check the network. An
            // HttpClient built on another handler, or a raw socket, still connects when the
            // network is None.
            if (CurrentNetwork == Network.None)
                throw new HttpRequestException("Unable to resolve host: no network", new SocketException((int)SocketError.NetworkUnreachable));
        }

        /// <summary>The phone's network for HttpClient.</summary>
        public class HttpHandler : DelegatingHandler
        {
            public HttpHandler() : base(new HttpClientHandler()) { }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                ThrowIfNoNetwork();
                return base.SendAsync(request, cancellationToken);
            }

            protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                ThrowIfNoNetwork();
                return base.Send(request, cancellationToken);
            }
        }

        /// <summary>The phone's network for WebRequest and WebClient (registered for http:// and https:// at start).</summary>
        class WebRequests : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                ThrowIfNoNetwork();
                return WebRequest.CreateDefault(uri);
            }
        }

        // ---------------------------------------------------------------- shared preferences
        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();

        public static ISharedPreferences GetSharedPreferences(string name)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name ?? "", out var p)) preferences[name ?? ""] = p = new SharedPreferences();
                return p;
            }
        }

        // ---------------------------------------------------------------- screen items
        public class ShownDialog
        {
            public string Title, Message;
            public List<(string Text, Action OnClick)> Buttons = new List<(string Text, Action OnClick)>();
            public void Dismiss() { lock (Dialogs) Dialogs.Remove(this); }
        }

        public static List<string> Toasts { get; } = new List<string>();
        public static List<ShownDialog> Dialogs { get; } = new List<ShownDialog>();
        public static List<string> Snackbars { get; } = new List<string>();
        public static SortedDictionary<int, Notification> Notifications { get; } = new SortedDictionary<int, Notification>();

        public static void ShowDialog(ShownDialog dialog) { lock (Dialogs) if (!Dialogs.Contains(dialog)) Dialogs.Add(dialog); }
        public static void Notify(int id, Notification n) { lock (Notifications) Notifications[id] = n; }
        public static void CancelNotification(int id) { lock (Notifications) Notifications.Remove(id); }
        // As on Android, the notification of a service in the foreground stays.
        public static void CancelAllNotifications()
        {
            List<int> kept;
            lock (services) kept = services.Values.Where(s => s.IsForeground).Select(s => s.ForegroundId).ToList();
            lock (Notifications) foreach (var id in Notifications.Keys.Except(kept).ToList()) Notifications.Remove(id);
        }

        // ---------------------------------------------------------------- resources
        static Dictionary<(string, string), int> resourceIds;
        static Dictionary<int, (string Type, string Name)> resourceNames;
        static Dictionary<string, string> strings, colors;

        public static string ResourcesDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<string, string> designerClass = new Dictionary<string, string>
        {
            ["anim"] = "Animation", ["attr"] = "Attribute", ["dimen"] = "Dimension", ["bool"] = "Boolean", ["integer"] = "Integer",
        };

        static void LoadResourceIds()
        {
            if (resourceIds != null) return;
            var ids = new Dictionary<(string, string), int>();
            var names = new Dictionary<int, (string, string)>();
            var designer = AppAssembly?.GetCustomAttributes<Android.Runtime.ResourceDesignerAttribute>().FirstOrDefault(a => a.IsApplication);
            var resource = designer != null ? AppAssembly.GetType(designer.FullName) : null;
            var reverse = designerClass.ToDictionary(kv => kv.Value, kv => kv.Key);
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var type = reverse.TryGetValue(nested.Name, out var t) ? t : nested.Name.ToLowerInvariant();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)f.GetValue(null);
                    ids[(type, f.Name)] = value;
                    names.TryAdd(value, (type, f.Name));
                }
            }
            resourceNames = names;
            resourceIds = ids;
        }

        /// <summary>The app's resource id (aapt type names: "id", "layout", "drawable"...), 0 when unknown.</summary>
        public static int ResourceId(string type, string name)
        {
            LoadResourceIds();
            if (resourceIds.TryGetValue((type, name), out var id)) return id;
            return resourceIds.TryGetValue((type, name.Replace('.', '_')), out id) ? id : 0;
        }

        /// <summary>The resource's entry name ("button_yellow_pause"), null when unknown.</summary>
        public static string ResourceName(int id)
        {
            LoadResourceIds();
            return resourceNames.TryGetValue(id, out var e) ? e.Name : null;
        }

        public static string ResourceType(int id)
        {
            LoadResourceIds();
            return resourceNames.TryGetValue(id, out var e) ? e.Type : null;
        }

        /// <summary>Resolves "@type/name" (or "@+id/name") to an id; 0 when it is no reference.</summary>
        public static int ResolveReference(string value)
        {
            // Framework references (@android:) and theme attributes (?attr/) resolve to 0 here,
            // unlike Android.
            if (string.IsNullOrEmpty(value) || value[0] != '@' || value.StartsWith("@android:")) return 0;
            var slash = value.IndexOf('/');
            if (slash < 0) return 0;
            var type = value.Substring(1, slash - 1).TrimStart('+');
            return ResourceId(type, value.Substring(slash + 1));
        }

        static void LoadValues()
        {
            if (strings != null) return;
            var s = new Dictionary<string, string>();
            var c = new Dictionary<string, string>();
            // Only the unqualified values folder is read. Language, night and other qualified
            // folders are never chosen, unlike Android's configuration matching.
            var dir = Path.Combine(ResourcesDirectory, "values");
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (name == null) continue;
                        if (e.Name == "string") s[name] = Unescape(e.Value);
                        else if (e.Name == "color") c[name] = e.Value.Trim();
                        else if (e.Name == "item" && (string)e.Attribute("type") == "color") c[name] = e.Value.Trim();
                    }
            colors = c;
            strings = s;
        }

        static string Unescape(string v)
        {
            v = v.Trim();
            if (v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
            // Only these four escapes are undone. Backslash-t and backslash-u sequences are left
            // as written, where Android converts them.
            return v.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        public static string GetString(int id) => GetString(ResourceName(id) ?? "");

        public static string GetString(string name)
        {
            LoadValues();
            if (!strings.TryGetValue(name, out var v)) throw new Resources.NotFoundException("String resource " + name);
            return v.StartsWith("@string/") ? GetString(v.Substring(8)) : v;
        }

        /// <summary>A text attribute's value: "@string/x" resolved, anything else as written.</summary>
        public static string ResolveText(string value) =>
            value != null && value.StartsWith("@string/") ? GetString(value.Substring(8)) : value;

        public static int GetColor(int id) => GetColor(ResourceName(id) ?? "");

        /// <summary>A colour from values/ (or the default of a res/color selector) as ARGB.</summary>
        public static int GetColor(string name)
        {
            LoadValues();
            if (colors.TryGetValue(name, out var v)) return ParseColor(v);
            var selector = Path.Combine(ResourcesDirectory, "color", name + ".xml");
            if (File.Exists(selector))
            {
                var item = XDocument.Load(selector).Root.Elements("item").LastOrDefault();
                return ParseColor((string)item?.Attribute(AndroidNs + "color"));
            }
            throw new Resources.NotFoundException("Color resource " + name);
        }

        public static int ParseColor(string v)
        {
            if (string.IsNullOrEmpty(v)) return 0;
            if (v.StartsWith("@color/")) return GetColor(v.Substring(7));
            // Only white and black are known framework colours; any other @android:color gives 0.
            if (v.StartsWith("@android:color/"))
                switch (v.Substring(15))
                {
                    case "white": return unchecked((int)0xFFFFFFFF);
                    case "black": return unchecked((int)0xFF000000);
                    default: return 0;
                }
            var hex = v.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            return unchecked((int)Convert.ToUInt32(hex, 16));
        }

        /// <summary>A menu from Resources/menu/&lt;name&gt;.xml: its items (groups flattened) with ids, titles, icons, visibility.</summary>
        public static Menu InflateMenu(int menuRes)
        {
            var menu = new Menu();
            var name = ResourceName(menuRes) ?? throw new Resources.NotFoundException("Menu resource " + menuRes);
            var doc = XDocument.Load(Path.Combine(ResourcesDirectory, "menu", name + ".xml"));
            foreach (var e in doc.Root.Descendants("item"))
            {
                // Items of a nested submenu are skipped, so submenus do not appear, unlike with
                // Android's MenuInflater.
                if (e.Parent != doc.Root && e.Parent.Name != "group") continue;
                var item = menu.Add(ResolveReference((string)e.Attribute(AndroidNs + "id")), ResolveText((string)e.Attribute(AndroidNs + "title")));
                item.Icon = ResolveReference((string)e.Attribute(AndroidNs + "icon"));
                item.Visible = (string)e.Attribute(AndroidNs + "visible") != "false";
                item.Checked = (string)e.Attribute(AndroidNs + "checked") == "true";
                item.Enabled = (string)e.Attribute(AndroidNs + "enabled") != "false";
            }
            return menu;
        }
    }
}
