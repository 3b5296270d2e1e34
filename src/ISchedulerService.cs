/*
 * Supplies Rx schedulers for the main thread, current thread, dispatcher, immediate, new-thread
 * and thread-pool execution.
 */
using System.Reactive.Concurrency;

namespace TALDANIA
{
    public interface ISchedulerService
    {
        IScheduler MainThread();
        IScheduler CurrentThread();
        IScheduler Dispatcher();
        IScheduler Immediate();
        IScheduler NewThread();
        IScheduler ThreadPool();
    }
}
