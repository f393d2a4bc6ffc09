/*
 * Lets a caller start a task without awaiting it. Exceptions go to the optional handler and are
 * dropped when it is null.
 */
using System;
using System.Threading.Tasks;

namespace Ralsalio.Custom
{
    public static class TaskUtilities
    {
        public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
