// Stands in for Google Play services and Firebase on the device: Android.Gms.Common (the services are
// there), Android.Gms.Ads (an ad service that shows no ad) and Firebase.Messaging. FCM's part is to hand
// the app's messaging service (the one whose [IntentFilter] takes com.google.firebase.MESSAGING_EVENT) the
// device token of the install, kept in the files folder (a new one when FCM rotates it), and to deliver
// RemoteMessages to it; both are called on the caller's thread, as FCM calls on a worker thread. The
// pushes the backend sent to this device's token wait as files in that token's folder under
// RALSALIO_FCM_FOLDER (default .run/fcm), held while the app is not running; from its start they are
// delivered, oldest first, on a worker thread that looks for them every half second.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public sealed class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "Google Play services error " + errorCode;
    }
}

namespace Android.Gms.Ads
{
    public sealed class AdSize
    {
        public static AdSize SmartBanner { get; } = new AdSize();
    }

    public sealed class AdRequest
    {
        public sealed class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdView : global::Android.Views.View
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }

        public void LoadAd(AdRequest request) => global::Android.Util.Log.Debug("Ads", "no ad served for " + AdUnitId);
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Context
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public sealed class RemoteMessage
    {
        public RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }

    public static class FirebaseCloudMessaging
    {
        static readonly Lazy<FirebaseMessagingService> service = new Lazy<FirebaseMessagingService>(() =>
            (FirebaseMessagingService)Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(RemoteMessage).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Single(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) &&
                    t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>()
                        .Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))));

        static string TokenFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "fcm_token");

        static Timer held;

        /// <summary>The device token; a new install gets one, handed to the service. The pushes held for it are delivered from now on.</summary>
        public static string Start()
        {
            string token = File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : NewToken();
            held ??= new Timer(_ => DeliverHeld(), null, 0, 500);
            return token;
        }

        static void DeliverHeld()
        {
            lock (service)
            {
                string folder = Path.Combine(Environment.GetEnvironmentVariable("RALSALIO_FCM_FOLDER") ?? Path.Combine(".run", "fcm"), File.ReadAllText(TokenFile));
                foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0])
                {
                    var push = JsonSerializer.Deserialize<Push>(File.ReadAllText(file));
                    File.Delete(file);
                    Deliver(new RemoteMessage(push.From, push.Data));
                }
            }
        }

        sealed class Push
        {
            public string From { get; set; }
            public Dictionary<string, string> Data { get; set; }
        }

        /// <summary>FCM gives the install a new token (as when it rotates one) and hands it to the service.</summary>
        public static string NewToken()
        {
            var token = Guid.NewGuid().ToString("N");
            File.WriteAllText(TokenFile, token);
            service.Value.OnNewToken(token);
            return token;
        }

        public static void Deliver(RemoteMessage message) => service.Value.OnMessageReceived(message);
    }
}
