/*
 * Builds the main tabbed screen with People and Messages tabs, but only when the user is logged in
 * and no authentication is under way. Each time it appears, it restores the last chosen tab, runs
 * login, connects chat services and checks push notification registration. The chosen tab's title
 * is saved through Settings.TabSelected when the page disappears and read back when it appears, so
 * those two overrides work as a pair.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Ralsalio.ViewModels;
using Ralsalio.IoC;
using Ralsalio.Interfaces;
using Ralsalio.Helpers;
using Microsoft.AppCenter.Analytics;
using Ralsalio.Services.Logging;
using Ralsalio.Services.Analytics;
using Microsoft.Identity.Client;
using Autofac;

namespace Ralsalio
{
    public partial class TabsPage : TabbedPage
    {
        /// <summary>
        /// Stops a second login from starting if OnAppearing fires again while LogIn is still
        /// awaited. It stays true after LogIn throws, so later appearances skip login.
        /// </summary>
        bool _authenticating;

        public TabsPage()
        {         
            InitializeComponent();
            if (Settings.IsLoggedIn && !RalsalioManager.DefaultManager.IsInAuthenticationProgress)
            {
                UserListPage userListPage = new UserListPage
                {
                    IconImageSource = "friends_icon.png",
                    Title = "People"
                };

                Children.Add(userListPage);

                MessagesListPage messagesListPage = new MessagesListPage()
                {
                    IconImageSource = "chat_icon.png",
                    Title = "Messages"
                };

                Children.Add(messagesListPage);
                
                // The tab is not chosen here; OnAppearing picks it from the saved title.
                this.CurrentPage = null;
            }
        }


        public async void NavigateToSettingsPage(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (RalsalioManager.DefaultManager.IsInAuthenticationProgress || !Settings.IsLoggedIn)
                return;

            if (Children.Count > 0)
            {
                // Any saved title other than "People", including an empty one, selects the
                // Messages tab. Index 1 is valid because the constructor adds both tabs together.
                this.CurrentPage = Settings.TabSelected == "People" ? Children[0] : Children[1];
            }

            if (!_authenticating)
            {
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var loginService = scope.Resolve<ILoginService>();
                    try
                    {
                        _authenticating = true;
                        await loginService.LogIn();
                        _authenticating = false;
                    }
                    catch (MsalClientException msalEx)
                    {
                        // An MSAL client exception is recorded as a cancelled sign-in and nothing
                        // more, so the steps below still run.
                        AnalyticsLoggingService.LogAnalytics("User cancelled authentication", msalEx); 
                    }
                    catch (Exception ex)
                    {
                        // Any other failure ends the session and shows the login page modally. The
                        // chat connection below is still attempted afterwards.
                        ErrorLoggingService.LogError(ex);
                        await loginService.Logout();
                        await Navigation.PushModalAsync(new LoginPage(""), false);
                    }                    
                }                
            }
                            
            await RalsalioManager.ConnectToChatServicesAsync();
            await VerifyNotificationRegistration();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();      
            
            if (CurrentPage != null)
            {
                // OnAppearing compares this saved title against "People".
                Settings.TabSelected = CurrentPage.Title;
            }
        }      

        async void Share_Clicked(object sender, EventArgs e)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = "http://app.example/home/download",
                Title = "Tendrils - Vegan Dating",
                Subject = "Tendrils - Vegan Dating",
                Text = "I'm using Tendrils to connect and chat with other vegans and vegetarians. Tendrils is enhanced with filtering mechanism to find the people you're interested in."
            });

            // The event is recorded only after the share request has finished.
            Analytics.TrackEvent("Share_Clicked");
        }

        async Task VerifyNotificationRegistration()
        {
            // Android registration is awaited, iOS registration is a synchronous call, and other
            // platforms are not registered.
            if (!App.NotificationsRegisterer.IsRegisteredForNotification())
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                     await App.NotificationsRegisterer.RegisterForNotificationsAsync();
                }
                else if(DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    App.NotificationsRegisterer.RegisterForNotifications();
                }                
            }            
        }
    }
}
