// Stands in for the App Center SDK (Microsoft.AppCenter, .Analytics, .Crashes), the analytics and
// crash-reporting service: every event and error is written as one line to stdout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and nothing is sent anywhere, unlike the App Center SDK, which
        /// starts its services with that secret.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Write("AppCenter", "started " + string.Join(", ", services.Select(s => s.Name)), null);

        internal static void Write(string service, string text, IDictionary<string, string> properties)
        {
            var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.WriteLine(("[" + service + "] " + text + props).Replace("\r", "").Replace("\n", " | "));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Write("Analytics", "event " + name, properties);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Write("Crashes", "error " + exception.GetType().FullName + ": " + exception.Message, properties);
    }
}
