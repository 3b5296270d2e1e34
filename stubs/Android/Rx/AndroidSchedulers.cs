// Stand-in for Rx.Xamarin.Android.Core: AndroidSchedulers (an Rx scheduler on the main looper).
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace Rx.Xamarin.Android.Core
{
    public static class AndroidSchedulers
    {
        static readonly IScheduler mainThread = new LooperScheduler();

        /// <summary>The scheduler that queues work onto the main looper.</summary>
        public static IScheduler MainThread() => mainThread;

        sealed class LooperScheduler : IScheduler
        {
            public DateTimeOffset Now => DateTimeOffset.Now;

            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
                => Schedule(state, TimeSpan.Zero, action);

            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
                => Schedule(state, dueTime - Now, action);

            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                // Disposing before the task runs cancels it; disposing after disposes what it returned.
                var slot = new SerialDisposable();
                long delay = (long)Math.Ceiling(Math.Max(0, dueTime.TotalMilliseconds));
                global::Android.OS.Looper.MainLooper.Post(() =>
                {
                    if (!slot.IsDisposed) slot.Disposable = action(this, state);
                }, delay);
                return slot;
            }
        }
    }
}
