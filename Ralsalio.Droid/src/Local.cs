/*
 * Builds and posts a local notification for a new chat message on the channel created by
 * MainActivity. When a sender id is given, tapping the notification reopens MainActivity with that
 * id, and MainActivity.OnNewIntent then opens the conversation. Each post takes the next id from a
 * counter on this instance. Afterwards the shared manager updates the badge and vibrates.
 */
using System;
using Xamarin.Forms;
using Ralsalio.Interfaces;
using Ralsalio.Droid;
using Ralsalio.Services;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using FFImageLoading.Forms.Platform;
using Microsoft.AppCenter.Analytics;
using UXDivers.Artina.Shared;
using UXDivers.Artina.Shared.Droid;
using UXDivers.Effects;
using Xamarin.Forms.Platform.Android;
using Ralsalio;

[assembly: Dependency(typeof(Local))]

namespace Ralsalio.Droid
{
	public class Local : FormsAppCompatActivity, INotifications
	{
		/// <summary>
		/// This counter is incremented after every post, so notifications from this instance don't
		/// replace one another. Being a short, it wraps to negative values after 32767.
		/// </summary>
		private short notificationId = 0;

		public void SendLocalNotification(string messageBody, string senderId, string fromUserId)
		{
			var bitTextStyle = new NotificationCompat.BigTextStyle();
			bitTextStyle.BigText(messageBody);

			// The channel id must match the one MainActivity.CreateNotificationChannel registers.
			// On Android 8 and later, a notification posted to an unregistered channel is not
			// shown.
			var notificationBuilder = new NotificationCompat.Builder(Android.App.Application.Context, "Tendrils_notify_001")
										  .SetSmallIcon(Resource.Drawable.app_logo)
										  .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.tendrils_logo))
										  .SetContentTitle("New message received")
                                          .SetSubText("From " + fromUserId)
										  .SetContentText(messageBody)
										  .SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification))
										  .SetDefaults((int) (NotificationDefaults.Sound | NotificationDefaults.Vibrate))
										  .SetStyle(bitTextStyle)
										  .SetPriority((int)NotificationPriority.Default);
            
            // Without a sender id the notification has no tap action and only informs.
            if (!string.IsNullOrEmpty(senderId))
            {
                var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                // With MainActivity's single-top launch mode, ClearTop delivers the intent to the
                // running instance through OnNewIntent instead of starting a new one.
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("senderId", senderId);
            
                var random = new System.Random();
                // A random request code keeps each PendingIntent distinct. Without it, intents
                // that differ only in extras would be matched to an earlier PendingIntent and
                // carry that notification's sender id.
                int pendingIntentId = random.Next();
                var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
                notificationBuilder.SetContentIntent(pendingIntent);
            }
			NotificationManager notificationManager = NotificationManager.FromContext(Android.App.Application.Context);
			notificationManager.Notify(notificationId++, notificationBuilder.Build());
			RalsalioManager.DefaultManager.SetNotificationBadgeAndVibrate();

        }
	}
}
