/*
 * Shows a logout screen that pads its content below the iOS top safe-area inset. Pressing logout
 * unregisters notifications by platform, logs out through a service resolved from a container
 * scope, records an analytics event and pushes the login page modally.
 */
using Autofac;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using System;
using Ralsalio.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralsalio.Views.Logins
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutPage : ContentPage
    {
        public LogoutPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The insets are read on every appearance, and only the top one is applied.
            var safeAreaInsets = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();

            mainContainerGrid.Margin = new Thickness(0, safeAreaInsets.Top, 0, 0);
        }

        private async void LogoutButton_Clicked(object sender, EventArgs e)
        {
            // Disabled first so repeated taps cannot start a second logout during the awaits;
            // nothing here re-enables it.
            LogoutButton.IsEnabled = false;

            // Android awaits an async unregister while iOS calls a synchronous one; other
            // platforms skip this step.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await App.NotificationsRegisterer.UnregisterForNotificationsAsync();
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                App.NotificationsRegisterer.UnregisterForNotifications();
            }

            // Disposing the scope after Logout finishes releases what it resolved.
            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                await scope.Resolve<ILoginService>().Logout();
            }
            
            Analytics.TrackEvent("LogoutButton_Clicked");

            await Navigation.PushModalAsync(new LoginPage(""));
        }

        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }
}
