/*
 * Lets Xamarin.Forms shared code, through the DependencyService registration, clear every
 * notification this app has posted, using the application context.
 */
using Android.App;
using AndroidX.Core.App;
using Ralsalio.Interfaces;
using Ralsalio.Droid.Notifications;
using Xamarin.Forms;

[assembly: Dependency(typeof(NotificaitonCancelService))]

namespace Ralsalio.Droid.Notifications
{
    public class NotificaitonCancelService : INotificaitonCancel
    {
        public void CancelAllNotifications()
        {
            var notificationManager = NotificationManagerCompat.From(Android.App.Application.Context);
            notificationManager.CancelAll();
        }
    }
}
