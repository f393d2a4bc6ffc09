/*
 * Hosts the Xamarin.Forms app as the launcher activity. OnCreate initializes the platform plugins
 * and UI libraries in a fixed order, creates the chat notification channel and loads App. Platform
 * callbacks are passed on to shared code: permission results go to both permission plugins,
 * activity results go to the MSAL continuation helper, and a tapped notification's intent opens
 * the sender's conversation. Push registration goes through Azure Notification Hubs with the
 * stored FCM token, and synchronous wrappers block on the async calls.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using FFImageLoading.Forms.Platform;
using Microsoft.AppCenter.Analytics;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.CurrentActivity;
using Ralsalio.Authentication;
using Ralsalio.Droid.Notifications;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using UXDivers.Artina.Shared;
using UXDivers.Artina.Shared.Droid;
using UXDivers.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Microsoft.Identity.Client;

[assembly: UsesFeature("android.hardware.camera", Required = true)]

namespace Ralsalio.Droid
{
    /// <summary>
    /// Single-top lets a notification tap reach the running instance through OnNewIntent. The
    /// listed configuration changes call OnConfigurationChanged instead of recreating the activity.
    /// </summary>
    [Activity(Label = "Tendrils", Icon = "@drawable/icon", Theme = "@style/Theme.Splash", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.UiMode | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity, IRegisterForNotifications
    {
        /// <summary>
        /// This holds the locale in effect at creation, which OnConfigurationChanged compares
        /// against on old Android versions.
        /// </summary>
        private Java.Util.Locale _locale;

        protected override void OnCreate(Bundle bundle)
        {
            // The window feature and the switch from the splash theme to the main theme must come
            // before base.OnCreate, which applies the theme and creates the window.
            Window.RequestFeature(Android.Views.WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);
			

            // Forms reads these layout resources when it builds its toolbar and tabs, so they are
            // set before anything is loaded.
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;

            CrossCurrentActivity.Current.Init(this, bundle);

            //needed to register the dependency service
            DependencyService.Register<IParentWindowLocatorService, AndroidParentWindowLocatorService>();

            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);

            // The result is ignored here; the call only records a missing or broken Play Services
            // install in analytics.
            IsPlayServicesAvailable();

            CreateNotificationChannel();

            // The image renderer is initialized before Forms.Init, and Forms.Init before
            // LoadApplication builds any page.
            CachedImageRenderer.Init(false);

            Xamarin.Forms.Forms.Init(this, bundle);

            AiForms.Renderers.Droid.SettingsViewInit.Init();

            GrialKit.Init(this, "Ralsalio.Droid.GrialLicense");
            FormsHelper.ForceLoadingAssemblyContainingType(typeof(Effects));

            _locale = Resources.Configuration.Locale;

            App.Init(this);

            Microsoft.WindowsAzure.MobileServices.CurrentPlatform.Init();

            LoadApplication(new App(new IoC.AppSetup()));
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8. Earlier versions ignore the channel
            // id passed to the builder.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // notification channel for android 8
                NotificationChannel notificationChannel = new NotificationChannel("Tendrils_notify_001", "New message received", NotificationImportance.High);
                notificationChannel.Description = "Channel for any new chat messages received";
                // Creating a channel that already exists doesn't duplicate it, so running this on
                // every OnCreate is harmless.
                var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(notificationChannel);

            }
        }
        

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            GrialKit.NotifyConfigurationChanged(newConfig);

            // On KitKat and earlier, a changed locale recreates the activity so resources reload.
            // OnCreate then captures the new locale. Newer versions do nothing here.
            if (Android.OS.Build.VERSION.SdkInt <= BuildVersionCodes.Kitkat)
            {
                if (!_locale.Equals(newConfig.Locale))
                {
                    Recreate();
                }
            }

        }

        /// <summary>
        /// Returns false when Play Services is unavailable. It logs the library's error text if the
        /// user can resolve the problem, and a fixed message otherwise.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Analytics.TrackEvent("Google Play Services Error", new Dictionary<string, string>{ {"1", GoogleApiAvailability.Instance.GetErrorString(resultCode)} });

                }
                else
                {
                    Analytics.TrackEvent("Google Play Services Error", new Dictionary<string, string> { { "1", "This device is not supported" } });
                }

                return false;
            }
            else
            {
                return true;
            }
        }


        public async System.Threading.Tasks.Task<bool> RegisterForNotificationsAsync()
        {
            if (string.IsNullOrEmpty(Settings.FCMToken))
            {
                //if we dont have the latest token, we will send registration request when onTokenRefresh is called.
                return false;
            }

            // The result reports whether the push installation was registered with the current
            // token.
            return await AzureNotificationHubService.RegisterAsync(RalsalioManager.DefaultManager.CurrentClient.GetPush(), Settings.FCMToken);
        }

        /// <summary>
        /// Waits for the async registration, which runs on the thread pool so its awaits never need
        /// the waiting thread.
        /// </summary>
        public bool RegisterForNotifications()
        {
            // If the task fails, the failure surfaces here as an AggregateException thrown by
            // Result.
            return System.Threading.Tasks.Task.Run(() => RegisterForNotificationsAsync()).Result;
        }


        public async System.Threading.Tasks.Task<bool> UnregisterForNotificationsAsync()
        {
            return await AzureNotificationHubService.UnregisterAsync(RalsalioManager.DefaultManager.CurrentClient.GetPush());
        }

        /// <summary>
        /// Waits for the async unregistration, run on the thread pool like RegisterForNotifications.
        /// </summary>
        public bool UnregisterForNotifications()
        {
            return System.Threading.Tasks.Task.Run(() => UnregisterForNotificationsAsync()).Result;
        }

        /// <summary>
        /// The device counts as registered when the push client holds a non-empty installation id.
        /// </summary>
        public bool IsRegisteredForNotification()
        {
            return !string.IsNullOrEmpty(RalsalioManager.DefaultManager.CurrentClient.GetPush().InstallationId);
        }


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            //camera and position permission
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Each permission plugin gets the same result, so requests made through either one
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

		
        /// <summary>
        /// A tapped message notification brings the sender's id; that conversation opens on the
        /// detail page, as the messages list opens one. An intent without it changes nothing.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            var senderId = intent.GetStringExtra("senderId");
            // The intent is ignored unless a user is logged in and the main page is RootPage,
            // whose Detail stack receives the chat page.
            if (string.IsNullOrEmpty(senderId) || !Settings.IsLoggedIn || !(Xamarin.Forms.Application.Current.MainPage is RootPage root))
                return;
            // Being async void, this method has no caller to observe a failure, so the catch logs
            // it instead.
            try
            {
                var profile = RalsalioManager.DefaultManager.LoggedInUserProfile;
                // If the sender's profile is not found, the page gets a null username.
                var sender = await RalsalioManager.DefaultManager.GetChatUserProfileAsync(senderId);
                await root.Detail.Navigation.PushAsync(new ChatMessagesListPage(senderId, profile.Username, profile.Id, profile.ProfilePhotoURI, sender?.Username));
            }
            catch (Exception ex)
            {
                Services.Logging.ErrorLoggingService.LogError(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Passes the result to MSAL so that an interactive sign-in started from this activity
            // can complete.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

    }
}
