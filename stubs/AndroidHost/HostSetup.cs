// The start: does the Android OS's part in starting the app and no more. Shared by
// Program and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Firebase.Messaging;
using Ralsalio.Droid;
using Xamarin.Forms;

namespace Ralsalio.AndroidHost
{
    public static class HostSetup
    {
        public static MainActivity Activity { get; private set; }

        /// <summary>Points the app at this machine: each setting (environment variable) or its default.</summary>
        public static void ApplySettings()
        {
            Constants.ApplicationURL = Setting("RALSALIO_APPLICATION_URL", "http://127.0.0.1:5080");
            Constants.Authority = Setting("RALSALIO_AUTHORITY", "https://127.0.0.1:5443/tfp/ralsalio.test/B2C_1_WithApple");
            Constants.AuthorityPasswordReset = Setting("RALSALIO_AUTHORITY_PASSWORD_RESET", "https://127.0.0.1:5443/tfp/ralsalio.test/B2C_1_Password_Reset");
            Constants.RedirectUri = Setting("RALSALIO_REDIRECT_URI", "http://localhost:5090");
            Constants.ProfileImagePath = Setting("RALSALIO_PROFILE_IMAGE_PATH", "http://127.0.0.1:10000/devstoreaccount1/profileimages/");
            Constants.ConversationImagePath = Setting("RALSALIO_CONVERSATION_IMAGE_PATH", "http://127.0.0.1:10000/devstoreaccount1/conversationimages/");
            Constants.StorageConnectionString = Setting("RALSALIO_STORAGE_CONNECTION_STRING", "UseDevelopmentStorage=true");
        }

        static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// Applies the settings, creates the application and the launcher activity on the main thread as
        /// Android does, and lets FCM hand the app its device token. pageAppeared is called on the main
        /// thread for each page that comes on screen.
        /// </summary>
        public static MainActivity Start(Action<Page> pageAppeared = null, Action<object> dialogShown = null)
        {
            appeared = pageAppeared;
            shown = dialogShown;
            ApplySettings();
            Activity = OnMainThread(() =>
            {
                new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
                var activity = new MainActivity();
                if (pageAppeared != null)
                    activity.PageAppeared += (sender, page) => pageAppeared(page);
                if (dialogShown != null)
                    activity.DialogShown += (sender, dialog) => dialogShown(dialog);
                Instrumentation.CallActivityOnCreate(activity, null);
                return activity;
            });
            FirebaseCloudMessaging.Start();
            return Activity;
        }

        static Action<Page> appeared;
        static Action<object> shown;

        /// <summary>
        /// Starts the app again, as Android does when the person opens it after its process ended: a new
        /// application and launcher activity, with what the files folder keeps. The app's statics stay in
        /// this process.
        /// </summary>
        public static MainActivity Restart() => Start(appeared, shown);

        /// <summary>Runs the work on the main thread after the work queued there (at once when called there), and waits for its result.</summary>
        public static T OnMainThread<T>(Func<T> work)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return work();
            var done = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void OnMainThread(Action work) => OnMainThread(() =>
        {
            work();
            return true;
        });

        /// <summary>The page the person looks at.</summary>
        public static Page PageOnScreen => OnMainThread(() => Activity.PagesOnScreen.LastOrDefault());

        public static IReadOnlyList<Page> PagesOnScreen => OnMainThread(() => Activity.PagesOnScreen.ToList());

        /// <summary>The alerts and action sheets on screen, oldest first.</summary>
        public static IReadOnlyList<object> Dialogs => OnMainThread(() => Activity.DialogsOnScreen.ToList());

        /// <summary>The person taps a button of the oldest alert or action sheet on screen.</summary>
        public static void Answer(string button) => OnMainThread(() => Activity.Answer(button));

        public static IReadOnlyList<Notification> Notifications => NotificationManager.FromContext(Android.App.Application.Context).ActiveNotifications;

        /// <summary>The person leaves the app (the activity pauses, the app gets Sleep).</summary>
        public static void Sleep() => OnMainThread(() => Instrumentation.CallActivityOnPause(Activity));

        /// <summary>The person comes back (the activity resumes, the app gets Resume).</summary>
        public static void Resume() => OnMainThread(() => Instrumentation.CallActivityOnResume(Activity));

        /// <summary>
        /// The person taps a notification: Android starts its content intent, which the single-top MainActivity
        /// on top takes as a new intent, and the app comes back; a notification without one opens the app.
        /// </summary>
        public static void TapNotification(Notification notification) => OnMainThread(() =>
        {
            if (notification.ContentIntent != null)
                Instrumentation.CallActivityOnNewIntent(Activity, notification.ContentIntent.Intent);
            Instrumentation.CallActivityOnResume(Activity);
        });

        /// <summary>The person switched the device theme (RALSALIO_DEVICE_THEME): Android hands the activity its changed configuration.</summary>
        public static void ThemeChanged() => OnMainThread(() => Activity.OnConfigurationChanged(Activity.Resources.Configuration));
    }
}
