/*
 * Sets up the Xamarin.Forms app: the constructor builds the Autofac container, resolves the
 * messaging service, seeds default settings and picks the root page by login state. Start, resume
 * and sleep are forwarded to the messaging service. On start and resume, a signed-in user is
 * restored on the mobile client and chat is connected in the background. The theme follows the
 * system theme, and the chat database is created on first use.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsalio.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Ralsalio.Services.Logging;
using Microsoft.WindowsAzure.MobileServices;
using Ralsalio.Interfaces;
using Autofac;
using Ralsalio.Helpers;
using Ralsalio.IoC;
using UXDivers.Artina.Shared;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Ralsalio
{
    public partial class App : Application
    {
        public static IRegisterForNotifications NotificationsRegisterer { get; private set;}

        public static void Init(IRegisterForNotifications notificationRegister)
        {
            SetTheme();
            App.NotificationsRegisterer = notificationRegister;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Start is reported as a resume, which relies on the constructor having already
            // resolved the messaging service.
            _messagingService.SendOnAppResume();

            // Handle when your app starts
            Microsoft.AppCenter.AppCenter.Start("android={android-app-secret};" +
                  "uwp={uwp-app-secret};" +
                  "ios={ios-app-secret}", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            this.InitializeApp();
        }

        static ConversationDatabase conversationDatabase;

        static IMessagingService _messagingService = null;

        public App(AppSetup setup)
        {
            // Any exception here is logged and swallowed, so every step after the failing one,
            // including setting MainPage, is skipped.
            try
            {
                // The container must be assigned before the scope below can resolve services from
                // it.
                AppContainer.Container = setup.CreateContainer();

                InitializeComponent();

                using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope())
                {
                    // The service is resolved from a short-lived scope but kept in a static field
                    // that the lifecycle handlers share.
                    _messagingService = scope.Resolve<IMessagingService>();
                }

                Application.Current.RequestedThemeChanged += (s, a) => SetTheme();

                // Only on first run is a default Setting stored as JSON; the save is started but
                // not awaited.
                if (!Application.Current.Properties.ContainsKey("AppSettings"))
                {
                    Application.Current.Properties.Add("AppSettings", Newtonsoft.Json.JsonConvert.SerializeObject(new Models.Setting()));
                    Application.Current.SavePropertiesAsync();
                }

                Resources["DefaultStringResources"] = new Resx.AppResources();

                MainPage = GetMainPage();

                MainPage.SetValue(Xamarin.Forms.NavigationPage.BarTextColorProperty, Xamarin.Forms.Color.White);
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, ".ctor");
            }
            
        }

        protected override void OnResume()
        {
            base.OnResume();
            _messagingService.SendOnAppResume();
            InitializeApp();
        }

        protected override async void OnSleep()
        {
            // Handle when your app sleeps
            base.OnSleep();

            _messagingService.SendOnAppSleep();

            // The activity timestamp is only updated for logged-in users.
            if (Settings.IsLoggedIn)
                await RalsalioManager.DefaultManager.UpdateUserLastActivityTimeStamp();

        }

        public static Page GetMainPage()
        {
            // The RootPage argument is true when no user is logged in.
            return new RootPage(!Settings.IsLoggedIn);
        }

        public static ConversationDatabase ConversationDatabase
        {
            get
            {
                // The database is created on first access and the same instance is returned
                // afterwards.
                if (conversationDatabase == null)
                {
                    conversationDatabase = new ConversationDatabase(
                        DependencyService.Get<Ralsalio.Helpers.IFileHelper>().GetLocalPathFilePath("RalsalioChatDatabase.db3"));
                }
                return conversationDatabase;
            }
        }

        void InitializeApp()
        {
            if(Settings.IsLoggedIn)
            {
                // The user is rebuilt from the stored id and token only when the client has none,
                // so an existing session is kept.
                if (RalsalioManager.DefaultManager.CurrentClient.CurrentUser == null)
                    RalsalioManager.DefaultManager.CurrentClient.CurrentUser = new MobileServiceUser(Settings.UserId)
                    {
                        MobileServiceAuthenticationToken = Settings.AuthToken
                    };


                // The chat connection runs on the thread pool and is not awaited, so startup does
                // not wait for it.
                Task.Run(async () => await RalsalioManager.ConnectToChatServicesAsync(false));
            }            
        }

        static void SetTheme()
        {

            // Unspecified falls back to Light; any other value leaves the current theme unchanged.
            switch (Xamarin.Essentials.AppInfo.RequestedTheme)
            {
                case AppTheme.Unspecified:
                    Ralsalio.Helpers.Settings.SetTheme(Ralsalio.Helpers.Theme.Light);
                    break;
                case AppTheme.Light:
                    Ralsalio.Helpers.Settings.SetTheme(Ralsalio.Helpers.Theme.Light);
                    break;
                case AppTheme.Dark:
                    Ralsalio.Helpers.Settings.SetTheme(Ralsalio.Helpers.Theme.Dark);
                    break;
                default:
                    break;
            }

        }
    }
}
