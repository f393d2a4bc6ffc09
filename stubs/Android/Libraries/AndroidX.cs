// Stands in for AndroidX.Core.App (Xamarin.AndroidX.Core): NotificationCompat builds the notifications the
// notification manager keeps, and NotificationManagerCompat cancels them.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public abstract class Style
        {
        }

        /// <summary>The expanded text; with no screen to expand it on, the content text is what is kept.</summary>
        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) => this;
        }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Bitmap icon) { notification.LargeIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetSubText(string text) { notification.SubText = text; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }
            public Builder SetDefaults(int defaults) { notification.Defaults = defaults; return this; }
            /// <summary>
            /// The style is dropped, unlike AndroidX, which applies it to the built notification.
            /// </summary>
            public Builder SetStyle(Style style) => this;
            public Builder SetPriority(int priority) { notification.Priority = priority; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            /// <summary>
            /// Returns the one notification this builder fills, so later setter calls still change
            /// it; AndroidX makes a new notification on each call.
            /// </summary>
            public Notification Build() => notification;
        }
    }

    public sealed class NotificationManagerCompat
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager)
        {
            this.manager = manager;
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(NotificationManager.FromContext(context));

        public void CancelAll() => manager.CancelAll();
    }
}
