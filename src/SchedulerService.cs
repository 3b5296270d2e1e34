using System;
using System.Reactive.Concurrency;

namespace TALDANIA
{

    public sealed class SchedulerService : ISchedulerService
    {
        /// <summary>
        /// This is the current-thread scheduler and not the Android UI thread, so MainThread work
        /// runs on whichever thread schedules it.
        /// </summary>
        IScheduler MainThreadScheduler = Scheduler.CurrentThread;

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
