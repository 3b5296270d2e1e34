// Stand-in for the phone: the host-side Device that starts the app, drives it like a user and prints its screen.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Emulator
{
    /// <summary>What the device cannot do as asked (no such view, a bad argument): the user's error, not the app's.</summary>
    public class DeviceException : InvalidOperationException
    {
        public DeviceException(string message) : base(message) { }
    }

    /// <summary>One device running one app: launches it, pumps its main looper, taps, types, goes back, changes the
    /// network and prints the screen. The Android state lives in <see cref="Platform"/>.</summary>
    public partial class Device
    {
        static Device current;
        static readonly object gate = new object();
        int toastMark, snackbarMark, outsideMark;

        Device() { }

        /// <summary>Creates the app's [Application] class, runs its OnCreate and pumps, on a phone with that network from
        /// the start ("wifi", "cell" or "none"). A second call returns the same device.</summary>
        public static Device Start(Assembly app, string network = "wifi")
        {
            lock (gate)
            {
                if (current != null) return current;
                Platform.AppAssembly = app;
                var beside = Path.Combine(Path.GetDirectoryName(app.Location) ?? AppContext.BaseDirectory, "Resources");
                if (Directory.Exists(beside)) Platform.ResourcesDirectory = beside;
                Platform.SetNetwork(NetworkNamed(network));
                var device = new Device();
                Platform.StartApplication();
                current = device;
                device.Pump();
                device.IssueFirstToken();
                return device;
            }
        }

        public Application Application => Platform.Application;
        public Activity TopActivity => Platform.TopActivity;

        // ------------------------------------------------------------ launching

        /// <summary>Launches the app's MainLauncher activity, as the launcher icon does.</summary>
        public void Launch()
        {
            var type = Platform.MainLauncher ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");
            var intent = new Intent(Platform.Application, type).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            Launch(intent);
        }

        public void Launch(Intent intent)
        {
            Mark();
            Platform.StartActivity(Platform.Application, intent);
            Pump();
        }

        /// <summary>Opens a URL as a tapped link does (an ActionView intent, browsable).</summary>
        public void Open(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddCategory(Intent.CategoryBrowsable);
            Launch(intent);
        }

        // ------------------------------------------------------------ the main looper

        /// <summary>Runs the main looper until no task is due now.</summary>
        public void Pump()
        {
            lock (gate) while (Looper.MainLooper.RunPending() > 0) { }
        }

        /// <summary>Pumps until the condition holds; throws TimeoutException (with the screen) when it does not in time.</summary>
        public void PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Pump();
                if (condition()) return;
                if (clock.Elapsed > timeout)
                    throw new TimeoutException($"Condition not met within {timeout.TotalSeconds:0.#} s. Screen:\n{Screen()}");
                Sleep(timeout - clock.Elapsed);
            }
        }

        /// <summary>Lets the time pass, running the main looper's tasks as they fall due.</summary>
        public void Wait(TimeSpan time)
        {
            var clock = Stopwatch.StartNew();
            do
            {
                Pump();
                Sleep(time - clock.Elapsed);
            } while (clock.Elapsed < time);
            Pump();
        }

        static void Sleep(TimeSpan left)
        {
            var next = Looper.MainLooper.NextDue ?? TimeSpan.FromMilliseconds(10);
            var ms = Math.Min(Math.Min(next.TotalMilliseconds, 10), Math.Max(0, left.TotalMilliseconds));
            if (ms > 0) Thread.Sleep(TimeSpan.FromMilliseconds(ms));
        }

        // ------------------------------------------------------------ finding views

        /// <summary>The visible views of the top activity, in tree order.</summary>
        public IEnumerable<View> VisibleViews()
        {
            var top = Platform.TopActivity;
            return top == null ? Enumerable.Empty<View>() : Walk(top.ContentRoot).Where(v => v.IsShown);
        }

        static IEnumerable<View> Walk(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var v in Walk(child)) yield return v;
        }

        static int IdOf(string idName)
        {
            var id = Platform.ResourceId("id", idName);
            if (id == 0) throw new DeviceException($"The app has no id named '{idName}'.");
            return id;
        }

        /// <summary>The n-th visible view with that id name in the top activity, or null.</summary>
        public View Find(string idName, int n = 0)
        {
            var id = IdOf(idName);
            return VisibleViews().Where(v => v.Id == id).Skip(n).FirstOrDefault();
        }

        public T Find<T>(string idName, int n = 0) where T : View => (T)Find(idName, n);

        /// <summary>How many visible views have that id name.</summary>
        public int Count(string idName)
        {
            var id = IdOf(idName);
            return VisibleViews().Count(v => v.Id == id);
        }

        // ------------------------------------------------------------ acting

        /// <summary>Taps the n-th visible view with that id name (its first clickable self or ancestor); else a button of a
        /// dialog with that text; else a notification (or a notification action) with that title; else a visible text
        /// (texts compare ignoring case).
        /// Disabled views ignore the tap. Then pumps.</summary>
        public void Tap(string idOrText, int n = 0)
        {
            Mark();
            Pump();
            View view = Platform.ResourceId("id", idOrText) != 0 ? Find(idOrText, n) : null;
            if (view != null) { Click(view); Pump(); return; }

            var button = Snapshot(Platform.Dialogs).AsEnumerable().Reverse()
                .SelectMany(d => d.Buttons).Where(b => Same(b.Text, idOrText)).Skip(n).Select(b => b.OnClick).FirstOrDefault();
            if (button != null) { button(); Pump(); return; }

            Notification notification;
            lock (Platform.Notifications) notification = Platform.Notifications.Values.Where(x => Same(x.Title, idOrText)).Skip(n).FirstOrDefault();
            if (notification != null) { notification.ContentIntent?.Send(); Pump(); return; }

            PendingIntent action;
            lock (Platform.Notifications)
                action = Platform.Notifications.Values.SelectMany(x => x.Actions).Where(a => Same(a.Title, idOrText)).Skip(n).Select(a => a.Intent).FirstOrDefault();
            if (action != null) { action.Send(); Pump(); return; }

            view = VisibleViews().OfType<TextView>().Where(t => Same(t.Text, idOrText)).Skip(n).FirstOrDefault();
            if (view != null) { Click(view); Pump(); return; }

            throw new DeviceException($"Nothing to tap named '{idOrText}' (#{n}). Screen:\n{Screen()}");
        }

        static bool Same(string shown, string wanted) => string.Equals(shown?.Trim(), wanted, StringComparison.OrdinalIgnoreCase);

        static void Click(View view)
        {
            var target = view;
            for (var v = view; v != null; v = v.Parent)
                if (v.HasClickHandler || v is CompoundButton) { target = v; break; }
            if (target.Enabled) target.PerformClick();
        }

        /// <summary>Types into the text field with that id name (replacing its text), then pumps.</summary>
        public void Type(string idName, string text)
        {
            Mark();
            Pump();
            var view = Find(idName) as TextView ?? throw new DeviceException($"No visible text field '{idName}'. Screen:\n{Screen()}");
            view.Text = text;
            Pump();
        }

        /// <summary>Scrolls the visible list with that id name to its end, as a finger does, then pumps.</summary>
        public void Scroll(string idName)
        {
            Mark();
            Pump();
            var list = Find(idName) as Android.Support.V7.Widget.RecyclerView ?? throw new DeviceException($"No visible list '{idName}'. Screen:\n{Screen()}");
            list.ScrollToEnd();
            Pump();
        }

        /// <summary>The back key: dismisses the top dialog, else the top activity's OnBackPressed. Then pumps.</summary>
        public void Back()
        {
            Mark();
            Pump();
            var dialogs = Snapshot(Platform.Dialogs);
            if (dialogs.Count > 0) dialogs[dialogs.Count - 1].Dismiss();
            else Platform.Back();
            Pump();
        }

        /// <summary>Sets the network: "wifi", "cell" or "none" (broadcasts the connectivity change), then pumps.</summary>
        public void SetNetwork(string network)
        {
            Mark();
            Platform.SetNetwork(NetworkNamed(network));
            Pump();
            IssueFirstToken();
        }

        static Platform.Network NetworkNamed(string network)
        {
            switch ((network ?? "").Trim().ToLowerInvariant())
            {
                case "wifi": return Platform.Network.Wifi;
                case "cell": return Platform.Network.Cell;
                case "none": return Platform.Network.None;
                default: throw new DeviceException("network is wifi, cell or none");
            }
        }

        // ------------------------------------------------------------ the screen

        /// <summary>Toasts, snackbars and outside intents printed by Screen() are those since the last action.</summary>
        void Mark()
        {
            lock (Platform.Toasts) toastMark = Platform.Toasts.Count;
            lock (Platform.Snackbars) snackbarMark = Platform.Snackbars.Count;
            lock (Platform.OpenedOutside) outsideMark = Platform.OpenedOutside.Count;
        }

        static List<T> Snapshot<T>(List<T> list) { lock (list) return list.ToList(); }

        /// <summary>The top activity's visible views (one line each for those with an id name or something to show,
        /// indented by depth), then toasts, dialogs, notifications, snackbars and intents opened outside.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            var top = Platform.TopActivity;
            sb.AppendLine(top == null ? "[no activity]" : "[" + top.GetType().Name + "]");
            if (top != null) Print(top.ContentRoot, 0, sb);
            foreach (var t in Snapshot(Platform.Toasts).Skip(toastMark)) sb.AppendLine("toast: \"" + t + "\"");
            foreach (var d in Snapshot(Platform.Dialogs))
                sb.AppendLine("dialog: " + Join(d.Title, d.Message) + " " + string.Concat(d.Buttons.Select(b => "[" + b.Text + "]")));
            List<KeyValuePair<int, Notification>> notes;
            lock (Platform.Notifications) notes = Platform.Notifications.ToList();
            foreach (var (id, n) in notes.Select(kv => (kv.Key, kv.Value)))
                sb.AppendLine("notification " + id + ": " + Join(n.Title, n.Text, n.SubText) + " " + string.Concat(n.Actions.Select(a => "[" + a.Title + "]")));
            foreach (var s in Snapshot(Platform.Snackbars).Skip(snackbarMark)) sb.AppendLine("snackbar: \"" + s + "\"");
            foreach (var i in Snapshot(Platform.OpenedOutside).Skip(outsideMark)) sb.AppendLine("opened outside: " + Describe(i));
            return sb.ToString().TrimEnd();
        }

        static string Join(params string[] parts) => string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)).Select(p => "\"" + p + "\""));

        static string Describe(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent target)
                return "chooser \"" + intent.GetStringExtra(Intent.ExtraTitle) + "\" for " + target;
            return intent.ToString();
        }

        static void Print(View view, int depth, StringBuilder sb)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var idName = view.Id != 0 && Platform.ResourceType(view.Id) == "id" ? Platform.ResourceName(view.Id) : null;
            var what = view.Describe();
            var printed = idName != null || !string.IsNullOrEmpty(what);
            if (printed)
            {
                sb.Append(' ', depth * 2);
                if (idName != null) sb.Append('#').Append(idName);
                if (!string.IsNullOrEmpty(what)) sb.Append(idName != null ? " " : "").Append(what.Replace("\n", "\\n"));
                if (!view.Enabled) sb.Append(" (disabled)");
                sb.AppendLine();
            }
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList()) Print(child, printed ? depth + 1 : depth, sb);
        }
    }
}
