using System;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Ralsalio.Services.Logging;

namespace Ralsalio.Droid.Notifications
{
    /// <summary>
    /// Adds and removes this device's push installation on the backend through the mobile client's
    /// Push. A failure is logged and reported as false.
    /// </summary>
    public static class AzureNotificationHubService
    {
        public static async Task<bool> RegisterAsync(Push push, string fcmToken)
        {
            try
            {
                await push.RegisterAsync(fcmToken);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return false;
            }
        }

        public static async Task<bool> UnregisterAsync(Push push)
        {
            try
            {
                await push.UnregisterAsync();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return false;
            }
        }
    }
}
