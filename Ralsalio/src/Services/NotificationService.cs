/*
 * Asks the server to clear notifications for a logged-in user by posting to Notify/Clear. Nothing
 * is sent when logged out, and any exception is logged and swallowed, so callers never see a
 * failure.
 */
using System;
using System.Threading.Tasks;
using Ralsalio.Helpers;
using Ralsalio.Services.Logging;

namespace Ralsalio.Services
{
    public static class NotificationService
    {
        public static async Task ClearNotification()
        {
            try
            {
                if (Settings.IsLoggedIn)
                {
                    await RalsalioManager.DefaultManager.CurrentClient
                        .InvokeApiAsync("Notify/Clear", System.Net.Http.HttpMethod.Post, null);
                }
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }
    }
}
