// Stands in for the Grial UI kit's TaskExtensions.Forget: lets a task run on without being awaited,
// observing its fault so it is not reported as an unobserved task exception.
using System.Threading.Tasks;

namespace UXDivers.Artina.Shared
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
