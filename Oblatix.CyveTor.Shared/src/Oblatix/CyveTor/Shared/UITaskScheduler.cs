using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// The scheduler that runs tasks on the UI thread; the application sets it at start.
    /// </summary>
    public static class UITaskScheduler
    {
        public static TaskScheduler Current { get; set; }
    }
}
