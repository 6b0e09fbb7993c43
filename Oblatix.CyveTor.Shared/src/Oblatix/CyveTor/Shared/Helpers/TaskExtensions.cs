using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets the task run on without waiting for it; a failure is logged.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => Logger.Log(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
