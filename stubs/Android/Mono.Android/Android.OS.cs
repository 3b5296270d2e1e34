// Stand-in for Mono.Android: Android.OS (Bundle, Looper, Handler, HandlerThread, Binder, Build).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public interface IParcelable { }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
    }

    /// <summary>A string-keyed bag of values.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }

        public int Size() => Values.Count;
        /// <summary>
        /// A null key counts as absent here, and putting one throws from the Dictionary. Android
        /// bundles accept null keys.
        /// </summary>
        public bool ContainsKey(string key) => key != null && Values.ContainsKey(key);
        public void PutString(string key, string value) => Values[key] = value;
        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public void PutInt(string key, int value) => Values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;
        public object Get(string key) => key != null && Values.TryGetValue(key, out var v) ? v : null;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", Values.Select(kv => kv.Key + "=" + Show(kv.Value))) + "}]";

        static string Show(object v) => v is string[] a ? "[" + string.Join(", ", a) + "]" : v?.ToString() ?? "null";
    }

    /// <summary>A queue of tasks run on one thread. The main looper runs only when pumped (Device / tests);
    /// a HandlerThread's looper runs on its own thread.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        sealed class Task { public long Due; public long Seq; public Action Run; public object Token; }

        static readonly Stopwatch Clock = Stopwatch.StartNew();
        [ThreadStatic] static Looper current;
        static long seq;

        readonly object gate = new object();
        readonly List<Task> queue = new List<Task>();
        volatile bool quit;

        public string Name { get; }
        public Thread Thread { get; private set; }

        Looper(string name) { Name = name; }

        public static Looper MainLooper { get; } = new Looper("main");

        /// <summary>The looper of the calling thread; threads without one (the tests' and the device's thread,
        /// thread-pool threads) count as the main one.</summary>
        public static Looper MyLooper() => current ?? MainLooper;


        /// <summary>True on the thread that is running this looper's tasks right now.</summary>
        internal bool IsRunningHere => current == this;

        static long NowMillis => Clock.ElapsedMilliseconds;

        public void Post(Action action, long delayMillis = 0) => Post(action, delayMillis, null);

        internal void Post(Action action, long delayMillis, object token)
        {
            if (action == null) return;
            lock (gate)
            {
                if (quit) return;
                queue.Add(new Task { Due = NowMillis + Math.Max(0, delayMillis), Seq = Interlocked.Increment(ref seq), Run = action, Token = token });
                Monitor.PulseAll(gate);
            }
        }

        internal void Remove(object token)
        {
            lock (gate) queue.RemoveAll(t => t.Token != null && t.Token.Equals(token));
        }


        /// <summary>Time until the next task is due (zero when one is due now); null when the queue is empty.</summary>
        public TimeSpan? NextDue
        {
            get
            {
                lock (gate)
                {
                    if (queue.Count == 0) return null;
                    return TimeSpan.FromMilliseconds(Math.Max(0, queue.Min(t => t.Due) - NowMillis));
                }
            }
        }

        Task TakeDue()
        {
            lock (gate)
            {
                Task best = null;
                long now = NowMillis;
                foreach (var t in queue)
                    if (t.Due <= now && (best == null || t.Due < best.Due || (t.Due == best.Due && t.Seq < best.Seq))) best = t;
                if (best != null) queue.Remove(best);
                return best;
            }
        }

        /// <summary>Runs every task that is due now (including tasks they post that are due); returns how many ran.</summary>
        public int RunPending()
        {
            var previous = current;
            current = this;
            int ran = 0;
            try
            {
                Task t;
                while ((t = TakeDue()) != null) { t.Run(); ran++; }
            }
            finally { current = previous; }
            return ran;
        }

        internal void Loop()
        {
            current = this;
            Thread = Thread.CurrentThread;
            while (true)
            {
                Task t = null;
                lock (gate)
                {
                    while (!quit && (t = TakeDue()) == null)
                    {
                        var wait = queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, queue.Min(x => x.Due) - NowMillis);
                        Monitor.Wait(gate, wait);
                    }
                    if (quit) return;
                }
                // An exception from a task is logged and the loop carries on. On Android an
                // uncaught exception ends the looper's thread.
                try { t.Run(); }
                catch (Exception e) { Android.Util.Log.Error(Name, e.ToString()); }
            }
        }

        internal static Looper CreateThreadLooper(string name) => new Looper(name);

        public void Quit() { lock (gate) { quit = true; queue.Clear(); Monitor.PulseAll(gate); } }
    }

    public class Handler : Java.Lang.Object
    {
        public Looper Looper { get; }

        public Handler() : this(Looper.MyLooper()) { }
        public Handler(Looper looper) { Looper = looper ?? Looper.MainLooper; }

        public bool Post(Java.Lang.IRunnable r) => PostDelayed(r, 0);
        public bool Post(Action action) => PostDelayed(action, 0);
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
        {
            if (r == null) return false;
            Looper.Post(r.Run, delayMillis, new Token(this, r));
            return true;
        }
        public bool PostDelayed(Action action, long delayMillis)
        {
            // This returns true even after the looper has quit, when the task is silently dropped.
            // Android returns false in that case.
            Looper.Post(action, delayMillis, new Token(this, action));
            return true;
        }

        sealed class Token
        {
            readonly Handler h; readonly object what;
            public Token(Handler h, object what) { this.h = h; this.what = what; }
            public override bool Equals(object o) => o is Token t && t.h == h && (what == null || t.what == null || Equals(t.what, what));
            public override int GetHashCode() => h.GetHashCode();
        }
    }

    /// <summary>A thread with its own looper.</summary>
    public class HandlerThread : Java.Lang.Object
    {
        readonly Looper looper;
        Thread thread;

        public string Name { get; }
        public HandlerThread(string name) { Name = name; looper = Looper.CreateThreadLooper(name); }

        public void Start()
        {
            // A second Start does nothing here, while Android throws IllegalThreadStateException.
            if (thread != null) return;
            thread = new Thread(looper.Loop) { IsBackground = true, Name = Name };
            thread.Start();
        }

        /// <summary>
        /// The looper exists from construction, so it is non-null before Start. Android returns
        /// null until the thread is running, and Quit likewise always returns true.
        /// </summary>
        public Looper Looper => looper;
        public bool Quit() { looper.Quit(); return true; }
    }

    public enum BuildVersionCodes
    {
        Base = 1, IceCreamSandwich = 14, JellyBean = 16, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28,
    }

    public static class Build
    {
        public static string Model => "TALDANIA Device";

        public static class VERSION
        {
            /// <summary>
            /// The SDK level and release are fixed values.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Release => "8.0";
        }
    }
}
