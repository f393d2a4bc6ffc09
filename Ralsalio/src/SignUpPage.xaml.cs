using System;

using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        private readonly Profile _profile;
        readonly TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        public SignUpPage(Profile profile)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _profile = profile;
        }

        /// <summary>
		/// Executes when the page is displayed to the user.
		/// </summary>
		protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribe to the gesture recognizer's tapped event
            tapGestureRecognizer.Tapped += OnLoginStackTapped;

            // Add a GestureRecognizer to the login stack.
            loginStack.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Executes when the page is no longer displayed to the user.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Unsubscribe to the gesture recognizer's tapped event
            tapGestureRecognizer.Tapped -= OnLoginStackTapped;

            // Remove the GestureRecognizer from the login stack.
            loginStack.GestureRecognizers.Remove(tapGestureRecognizer);
        }

        public async void OnLoginStackTapped(object sender, EventArgs e)
        {
            // Returns to an existing login page instead of stacking a second one.
            if (LoginPage.IsPageInNavigationStack<LoginPage>(this.Navigation))
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new LoginPage(""));
            }
        }

        async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        private async void OnSignUpClicked(object sender, EventArgs args)
        {
            // Email, username and about text are copied as entered, even if the email validator
            // shows an error.
            _profile.Email = emailEntry.Text;
            _profile.Username = usernameEntry.Text;
            _profile.Description = descriptionEntry.Text;

            // The service is resolved from a lifetime scope disposed at the end of this block, so
            // it must not be kept past the update.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                var profileService = scope.Resolve<IProfileService>();

                if (await profileService.UpdateProfileAsync(_profile))
                {
                    // The flag is written only when UpdateProfileAsync returns true; a false
                    // result leaves the page as it is with no message.
                    Application.Current.Properties["authenticated"] = true;
                    await Application.Current.SavePropertiesAsync();

                    await Navigation.PushAsync(new UserListPage(), true);
                }
            }
        }
    }
}
