/*
 * Hands out Rx schedulers by role, so callers choose where work and callbacks run without naming
 * concrete schedulers.
 */
using System;
using System.Reactive.Concurrency;
using Rx.Xamarin.Android.Core;

namespace TALDANIA
{

    public sealed class SchedulerService : ISchedulerService
    {
        /// <summary>
        /// The Android UI thread, where views may be changed.
        /// </summary>
        IScheduler MainThreadScheduler = AndroidSchedulers.MainThread();

        /// <summary>
        /// The Android main-thread scheduler is created once per instance by the field initializer,
        /// and the same one is returned on every call.
        /// </summary>
        public IScheduler MainThread() { return MainThreadScheduler; }

        public IScheduler CurrentThread() { return CurrentThreadScheduler.Instance; }

        public IScheduler ThreadPool() { return Scheduler.Default; }

        public IScheduler Immediate() { return ImmediateScheduler.Instance; }

        public IScheduler NewThread() { return NewThreadScheduler.Default; }

        public IScheduler Dispatcher()
        {
            throw new NotImplementedException();
        }
    }

}
