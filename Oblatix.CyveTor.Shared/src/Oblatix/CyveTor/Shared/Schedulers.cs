using System.Reactive.Concurrency;

namespace Oblatix.CyveTor.Shared
{
    public static class Schedulers
    {
        /// <summary>
        /// Rx's shared scheduler that runs work as thread-pool tasks.
        /// </summary>
        public static IScheduler TaskPool => TaskPoolScheduler.Default;
    }
}
