/*
 * Turns incoming push data messages into visible Android notifications and keeps the device's push
 * registration current. OnMessageReceived reads the message text and an optional sender id from
 * the data payload and passes them to SendNotification. SendNotification builds the notification,
 * attaches a tap action that opens MainActivity only when a sender id exists, posts it under the
 * next id from a per-instance counter, and then updates the app badge. OnNewToken saves each
 * refreshed token in settings and, for a logged-in user, re-registers it with the notification hub
 * in the background. Errors while receiving, posting or registering are reported to crash tracking
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using AndroidX.Core.App;
using Firebase.Messaging;
using Microsoft.AppCenter.Crashes;
using Microsoft.WindowsAzure.MobileServices;

namespace Ralsalio.Droid.Notifications
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "FirebaseNotificationService";
        // Incremented on every post so each notification gets its own id and does not replace the
        // one before it; it starts at zero for each new instance of the service.
        short notificationId ;

        //Entry point for notification messages from firebase
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                Android.Util.Log.Debug(TAG, "From: " + message.From);
                string notificationBody = string.Empty;
                string subText = string.Empty;

                // Only the data payload is read, so the text must arrive under the custom
                // "message" key, not as a notification title or body.
                notificationBody = message.Data["message"];

                // The sender is optional; an empty value later means the notification is posted
                // with no tap action.
                string senderId = message.Data.ContainsKey("senderUserId") ? message.Data["senderUserId"] : string.Empty;

                Android.Util.Log.Debug(TAG, "Notification message body: " + notificationBody);
                SendNotification(notificationBody, senderId, subText);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Notification error", "OnMessageReceived method" } };
                Crashes.TrackError(ex, properties);
            }
        }

        void SendNotification(string messageBody, string senderId, string subText)
        {
            try
            {
                NotificationCompat.BigTextStyle textStyle = new NotificationCompat.BigTextStyle();
                textStyle.BigText(messageBody);

                var notificationBuilder = new NotificationCompat.Builder(this, "Tendrils_notify_001")
                           .SetSmallIcon(Resource.Drawable.notification_icon)
                           .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.NotificationLogo))
                           .SetContentTitle("New message received")
                           .SetContentText(messageBody)
                           .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                           .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
                           .SetStyle(textStyle)
                           .SetPriority((int)NotificationPriority.Default);

                if (!string.IsNullOrEmpty(senderId))
                {
                    var intent = new Intent(this, typeof(MainActivity));
                    // ClearTop removes any activities above an existing MainActivity in the task
                    // before it is shown.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    intent.PutExtra("senderId", senderId);
                    // A random request code keeps each PendingIntent distinct, so a newer one does
                    // not overwrite the sender extra of an earlier one; OneShot allows a single
                    // use, and Immutable is the mutability that Android 12 and later require.
                    var uniqueId = new Random().Next();
                    var pendingIntent = PendingIntent.GetActivity(this, uniqueId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
                    notificationBuilder.SetContentIntent(pendingIntent);
                }

                NotificationManager.FromContext(this).Notify(notificationId++, notificationBuilder.Build());

                // Runs only after Notify succeeds; an exception while building or posting skips
                // the badge update.
                RalsalioManager.DefaultManager.SetNotificationBadgeAndVibrate();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Notification error", "SendNotification method" } };
                Crashes.TrackError(ex, properties);
            }
        }

        public override void OnNewToken(string token)
        {
            Android.Util.Log.Debug(TAG, "New FCM token: " + token);

            Ralsalio.Helpers.Settings.FCMToken = token;

            // The token is saved either way, but it is sent to the hub only for a logged-in user,
            // because registration uses the current client.
            if(Ralsalio.Helpers.Settings.IsLoggedIn)
            { 
                // Registration runs on a thread-pool task that is not awaited, so this callback
                // returns at once; its failures are caught inside SendRegistrationToServerAsync.
                Task.Run(() => 
                {
                    return SendRegistrationToServerAsync(token);
                });
            }
        }

        async Task SendRegistrationToServerAsync(string token)
        {
            // Update notification hub registration
            try
            {
                // Registers the token with the push object of the manager's current client; a
                // failure is recorded with its message and is not retried.
                await AzureNotificationHubService.RegisterAsync(RalsalioManager.DefaultManager.CurrentClient.GetPush(), token);
            }
            catch (Exception ex)
            {
                var crashProps = new Dictionary<string, string> { { "1", "Error registering device: " + ex.Message } };
                Crashes.TrackError(ex, crashProps);
            }
        }
    }
}
