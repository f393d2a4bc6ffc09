using System;
using System.Collections.Generic;

namespace Ralsalio.Services.Analytics
{
    public static class AnalyticsLoggingService
    {
        /// <summary>
        /// Sends an analytics event named by the message, with the exception's type and text as
        /// its properties; for expected outcomes such as a cancelled sign-in, not for errors.
        /// </summary>
        public static void LogAnalytics(string message, Exception ex)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(message, new Dictionary<string, string>
            {
                { "Exception", ex.GetType().Name },
                { "Message", ex.Message }
            });
        }
    }
}
