/*
 * Drives sign-in and first-time profile setup on a page that swaps between three panels: a start
 * panel, a profile form and a terms panel. A tap starts interactive sign-in through the login
 * service, then loads the stored profile, merges social-media data into it and hands it to
 * CheckAndUpdateProfile. CheckAndUpdateProfile shows the terms panel for a complete profile or the
 * form for an incomplete one, and subscribes the matching handler to the accept button. Accepting
 * stores the user id, registers for notifications, saves app settings, publishes the logged-in
 * profile on the shared manager and closes the page. The shared state is the _profile field, the
 * held image stream and the manager's authentication flag.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Autofac;
using Microsoft.Identity.Client;
using Ralsalio.Authentication;
using Ralsalio.Models;
using Ralsalio.Services;
using Ralsalio.Helpers;
using Ralsalio.Services.Analytics;
using Ralsalio.Interfaces;
using Ralsalio.Views.Common;
using Ralsalio.Services.Logging;
using Microsoft.AppCenter.Analytics;
using UXDivers.Artina.Shared;

namespace Ralsalio
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Holds the photo picked on the form until OnSignUpClicked uploads and disposes it; null
        /// means nothing new was picked.
        /// </summary>
        private Stream _profileImageStream;
		/// <summary>
		/// The profile being signed in, shared by every handler on the page; it starts blank and is
		/// replaced after a successful lookup.
		/// </summary>
		private Profile _profile;
        /// <summary>
        /// Its Tapped event opens a fresh login page through OnLoginStackTapped.
        /// </summary>
        readonly TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        public LoginPage(string warningMessage = "")
        {
            // Construction errors are logged and swallowed, so the page is still created even if a
            // later step here fails.
            try
            {
                InitializeComponent();

                NavigationPage.SetHasNavigationBar(this, false);
                tapGestureRecognizer.Tapped += OnLoginStackTapped;

                _profile = new Profile();
                // Text already set on the label wins; the warning is used only when the label is
                // empty. For example, an empty label and warning "Session expired" shows "Session
                // expired".
                labelCannotAuthorize.Text = string.IsNullOrEmpty(labelCannotAuthorize.Text) ? warningMessage : labelCannotAuthorize.Text;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reads the iOS safe-area insets; only the bottom inset is used, to pad the form and
            // terms panels.
            var safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());

            // Make UI Safe Area aware
            secondPage.Padding = new Thickness(0, 0, 0, safeArea.Bottom);
            thirdPage.Padding = new Thickness(0, 0, 0, safeArea.Bottom);
        }

        /// <summary>
        /// Keeps the shared manager flag, the busy indicator and the sign-in button in step: while
        /// busy the indicator and label show and the button hides, and the reverse when idle.
        /// </summary>
        private void ToggleAuthenticationFlag(bool flag)
        {
            RalsalioManager.DefaultManager.IsInAuthenticationProgress = flag;
            LoginIndicator.IsVisible = flag;
            labelAuthenticating.IsVisible = flag;

            if (flag)
            {
                LoginIndicator.Start();
            }
            else
            {
                LoginIndicator.Stop();
            }

            emailLoginButton.IsVisible = !flag;
        }

        /// <summary>
        /// Runs the whole sign-in; every service is resolved from one lifetime scope that ends when
        /// the handler returns.
        /// </summary>
        public async void OnSignupStackTapped(object sender, EventArgs e)
        {
            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                var profileService = scope.Resolve<IProfileService>();
                var loginService = scope.Resolve<ILoginService>();
                try
                {
                    // Marks sign-in as in progress before the interactive login so the button
                    // cannot be pressed again.
                    ToggleAuthenticationFlag(true);

                    // The user context from the login is what the profile service uses to find the
                    // profile behind the token.
                    var userContext = await loginService.LogIn();
                    var profile = await profileService.GetUserProfileByToken(userContext);

                    if (profile != null)
                    {
                        _profile = profile;
                        // A second lookup by id replaces the token profile only when it returns
                        // something, so a null result keeps the first one.
                        var retrieveProfile = await profileService.GetProfileByIdAsync(profile.Id, true);
                        if (retrieveProfile != null)
                        {
                            _profile = retrieveProfile;
                        }
                    }
                    else
                    {
                        labelCannotAuthorize.Text = "We are not able to authenticate you";
                        ToggleAuthenticationFlag(false);
                        Analytics.TrackEvent("Not able to to authenticate");
                        return;
                    }

                    // Social-media data, when present, overwrites gender and age. The image name
                    // is replaced only when the social profile has one, and an old image is
                    // removed only when both names are non-empty.
                    var socialMediaProfile = await profileService.GetSocialMediaData();

                    if (socialMediaProfile != null)
                    {
                        _profile.Gender = socialMediaProfile.Gender;
                        _profile.Age = socialMediaProfile.Age;

                        // Update profile image

                        if (!string.IsNullOrEmpty(_profile.ImageName) & !string.IsNullOrEmpty(socialMediaProfile.ImageName))
                        {
                            // Remove existing image
                            await RemoveOldProfileImage(_profile.ImageName);
                        }

                        if (!string.IsNullOrEmpty(socialMediaProfile.ImageName))
                        {
                            _profile.ImageName = socialMediaProfile.ImageName;
                        }

                    }

                    // Decides which panel comes next and saves the profile if it is already
                    // complete.
                    await CheckAndUpdateProfile();

                    // Stored after the panel choice, whichever panel was shown.
                    Settings.UserId = _profile.Id;

                    // Connect to chat after the login is succesful
                    await RalsalioManager.ConnectToChatServicesAsync(true);
                }
                catch (MsalException msEx)
                {
                    // MSAL reports a user-dismissed sign-in with this error code.
                    if (msEx.ErrorCode == "authentication_canceled")
                    {
                        // The user canceled sign in.
                        labelCannotAuthorize.Text = "The authentication was cancelled.";
                        ToggleAuthenticationFlag(false);
                        Analytics.TrackEvent("Cancelled Authentication");
                        return;
                    }
                    else if (msEx.Message.Contains("AADB2C90118"))
                    {
                        // The user has forgotten their password.
                        try
                        {
                            // Runs the reset flow, then signs in again from scratch. Unlike the
                            // main path, no social-media data is merged, the user id is not stored
                            // here and chat is not connected.
                            await loginService.ResetPasswordAsync();

                            // Same lookup sequence as the main path: profile by token, then by id
                            // when found.
                            var userContext = await loginService.LogIn();
                            var profile = await profileService.GetUserProfileByToken(userContext);

                            if (profile != null)
                            {
                                _profile = profile;
                                var retrieveProfile = await profileService.GetProfileByIdAsync(profile.Id, true);
                                if (retrieveProfile != null)
                                {
                                    _profile = retrieveProfile;
                                }

                                // Picks the next panel for the freshly signed-in profile.
                                await CheckAndUpdateProfile();

                            }
                            else
                            {
                                labelCannotAuthorize.Text = "We are not able to authenticate you";
                                ToggleAuthenticationFlag(false);
                                Analytics.TrackEvent("Not able to to authenticate");
                            }
                        }
                        catch (Exception msEx2)
                        {
                            // Every failure during reset or the second sign-in ends here, since
                            // the outer catch blocks do not apply to exceptions thrown inside a
                            // catch.
                            if ((msEx2 as MsalServiceException)?.ErrorCode == "access_denied")
                            {
                                // The user canceled the password reset flow.
                                labelCannotAuthorize.Text = "Password reset was cancelled.";
                                // Only the service exception code is checked; any other exception
                                // type falls to the generic failure branch.
                                ToggleAuthenticationFlag(false);
                            }
                            else
                            {
                                labelCannotAuthorize.Text = "Password reset failed";
                                ErrorLoggingService.LogError(msEx2);
                                ToggleAuthenticationFlag(false);
                            }
                        }
                    }
                    else if (msEx.Message.Contains("AADB2C90091"))
                    {
                        // The user has cancelled entering self-asserted information.
                        labelCannotAuthorize.Text = "The authentication was cancelled";
                        // Logged as an analytics event with the exception rather than as an error.
                        AnalyticsLoggingService.LogAnalytics("The user has cancelled entering self-asserted information", msEx);
                        ToggleAuthenticationFlag(false);
                    }
                    else
                    {
                        // Any other MSAL error ends here and is logged as an error.
                        labelCannotAuthorize.Text = "An authentication error has occurred";
                        ErrorLoggingService.LogError(msEx);
                        ToggleAuthenticationFlag(false);
                    }
                }
                catch (Exception ex)
                {
                    // Handle the exception...
                    labelCannotAuthorize.Text = "Authentication failed";
                    // Non-MSAL failures, such as profile or chat service errors, land here.
                    ErrorLoggingService.LogError(ex);
                    ToggleAuthenticationFlag(false);
                }


                finally
                {
                    // Runs on every exit, including the early returns and success, so the
                    // indicator is hidden and the shared flag cleared once the next panel is
                    // shown.
                    ToggleAuthenticationFlag(false);
                }
            }
        }

        /// <summary>
        /// Returns to the start panel, signs out and clears the per-session state.
        /// </summary>
        private async void ShowFirstPage(object sender, EventArgs args)
        {
            // Discarding the profile means a later sign-in starts from a blank one rather than the
            // half-filled form; the next sign-in chooses the accept handler again.
            _profile = new Profile();
            // Removing a handler that was never added does nothing. Both are removed because
            // CheckAndUpdateProfile adds one with +=, and a handler left attached would run again
            // on the next accept.
            acceptButton.Clicked -= OnTermsAcceptedOnly;
            acceptButton.Clicked -= OnSignUpClicked;
            firstPageBackgroundImage.IsVisible = true;
            firstpageScrollView.IsVisible = true;
            secondPageBackgroundImage.IsVisible = false;
            secondPage.IsVisible = false;
            thirdPage.IsVisible = false;
            ToggleAuthenticationFlag(false);
            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                var loginService = scope.Resolve<ILoginService>();
                // Signs out through the login service before the analytics event is sent.
                await loginService.Logout();
            }
            Analytics.TrackEvent("Cancelled login flow. Back to first page.");
        }

        /// <summary>
        /// Looks only at the page directly under the top one. For a stack [A, B, C] it tests B, and
        /// a stack with zero or one page returns false.
        /// </summary>
        public static bool IsPageInNavigationStack<TPage>(INavigation navigation) where TPage : Page
        {
            // Check whether the previous page in the Navigation Stack is a TPage
            if ((navigation.NavigationStack.Count > 1 && navigation.NavigationStack[navigation.NavigationStack.Count - 2] is TPage))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Deletes a stored profile image by name through the image service.
        /// </summary>
        private async Task RemoveOldProfileImage(string imageName)
        {
            await ImageService.RemoveProfileImage(imageName);
        }

        /// <summary>
        /// Chooses between three outcomes for _profile: save it and show the terms, show the form
        /// to finish it, or clear stored credentials.
        /// </summary>
        private async Task CheckAndUpdateProfile()
        {
                    
            // Complete profile: save it and the app settings, publish it on the manager, then ask
            // only for the terms.
            if ((_profile != null) && (HasAllRequiredProfileDetails(_profile)))
            {
                using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
                {
                    var profileService = scope.Resolve<IProfileService>();
                    await profileService.UpdateProfileAsync(_profile);
                }

                using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
                {
                    var settingsService = scope.Resolve<ISettingsService>();
                    await settingsService.UpdateAppSettingsAsync(_profile.Orientation, _profile.Gender);
                }

                // Published before the terms are accepted, so the manager already has the profile
                // while the terms panel is shown.
                RalsalioManager.DefaultManager.LoggedInUserProfile = CreateStoredLoggerInUserProfile();
                RalsalioManager.DefaultManager.IsInAuthenticationProgress = false;

                //Display Terms and conditions - third page
                acceptButton.Clicked += OnTermsAcceptedOnly;
                // The terms panel's accept button now completes sign-in without a further profile
                // save.
                ShowThirdPage();

            }
            else if (_profile != null && !HasAllRequiredProfileDetails(_profile))
            {
                // Incomplete profile: the accept button will validate the form, save it and upload
                // the image.
                acceptButton.Clicked += OnSignUpClicked;
                ShowSecondPage();
                ToggleAuthenticationFlag(false);
            }
            else
            {
                // Reached only when _profile is null; stored id and token are cleared so no
                // half-signed-in state remains.
                Settings.UserId = null;
                Settings.AuthToken = null;
                labelCannotAuthorize.Text = "Authentication was not successful";
                Analytics.TrackEvent("Authentication was not successful");
                ToggleAuthenticationFlag(false);
            }
        }

        /// <summary>
        /// A profile counts as complete only with an image name, gender, orientation, diet and an
        /// age above zero. Email, username and description are not checked, so a profile with Age 0
        /// goes to the form even if everything else is set.
        /// </summary>
        private bool HasAllRequiredProfileDetails(Profile profile)
        {
            return !string.IsNullOrEmpty(profile.ImageName) &&
                !string.IsNullOrEmpty(profile.Gender) &&
                !string.IsNullOrEmpty(profile.Orientation) &&
                !string.IsNullOrEmpty(profile.Diet) &&
                (profile.Age != null && profile.Age.GetValueOrDefault() > 0);
        }

        /// <summary>
        /// Shows the form panel and fills every control from _profile so the user only adds what is
        /// missing.
        /// </summary>
        private void ShowSecondPage()
        {
            firstPageBackgroundImage.IsVisible = false;
            firstpageScrollView.IsVisible = false;
            secondPageBackgroundImage.IsVisible = true;
            secondPage.IsVisible = true;

            // Pickers are set to the profile's stored values, so a value not in a picker's list
            // leaves nothing matching.
            genderPicker.SelectedItem = _profile.Gender;

            // Ages 18 to 98 are offered, since the upper bound is exclusive; the list is refilled
            // each time the page shows.
            agePicker.Items.Clear();
            for (int age = 18; age < 99; age++)
            {
                agePicker.Items.Add(age.ToString());
            }

            // An age of 30 selects "30"; with no age, an empty string is given, which matches none
            // of the items.
            agePicker.SelectedItem = _profile.Age.HasValue ? _profile.Age.Value.ToString() : string.Empty;
            emailEntry.Text = _profile.Email;
            usernameEntry.Text = _profile.Username;
            orientationPicker.SelectedItem = _profile.Orientation;
            dietPicker.SelectedItem = _profile.Diet;
            descriptionEntry.Text = _profile.Description;
            if (!String.IsNullOrEmpty(_profile.ImageName))
            {
                // A null path from the image service, like a missing name, shows the missing-image
                // label and leaves the image source untouched.
                var profileImagePath = ImageService.GetProfileImagePath(_profile.ImageName);
                if (profileImagePath != null)
                {
                    imageMissingLabel.IsVisible = false;
                    profileImage.Source = profileImagePath;
                }
                else
                {
                    imageMissingLabel.IsVisible = true;
                }
            }
            else
            {
                imageMissingLabel.IsVisible = true;
            }
        }

        /// <summary>
        /// Shows the terms panel by hiding the start scroll view and the form; the background
        /// images are left as they are.
        /// </summary>
        private void ShowThirdPage()
        {
            firstpageScrollView.IsVisible = false;
            secondPage.IsVisible = false;
            thirdPage.IsVisible = true;
        }

        /// <summary>
        /// Saves the form as the full profile when the terms are accepted after filling it in. The
        /// validation uses non-short-circuit |, so every check is evaluated, and any failure
        /// returns without a message.
        /// </summary>
        private async void OnSignUpClicked(object sender, EventArgs args)
        {
            //Validate profile fields
            if (!userNameValidator.IsValid |
                dietPicker.SelectedIndex < 0 |
                !emailRequiredValidator.IsValid |
                !descriptionValidator.IsValid |
                (profileImage.Source == null) |
                !dietTypeValidator.IsValid)
                return;

            // Both buttons stay disabled while saving so a second tap cannot start a second save;
            // every failure path below turns them back on.
            acceptButton.IsEnabled = false;
            declineButton.IsEnabled = false;
            try
            {

                _profile.Email = emailEntry.Text;
                _profile.Username = usernameEntry.Text;
                // The picker holds age strings, so "25" becomes 25; with no selection the age
                // becomes 0, which HasAllRequiredProfileDetails treats as missing.
                _profile.Age = agePicker.SelectedIndex > -1 ? Convert.ToInt32(agePicker.SelectedItem) : 0;
                _profile.Gender = genderPicker.SelectedIndex > -1 ? genderPicker.SelectedItem.ToString() : "Other";
                _profile.Description = descriptionEntry.Text;
                _profile.Orientation = orientationPicker.SelectedIndex > -1 ? orientationPicker.SelectedItem.ToString() : "Other";
                // Validation above already returned when no diet was selected, so SelectedItem is
                // set here.
                _profile.Diet = dietPicker.SelectedItem.ToString();

                // A new image is uploaded only if one was picked on this page and not uploaded yet;
                // otherwise the existing ImageName is kept.
                if (_profileImageStream != null)
                {
                    // The returned name replaces the profile's image name before the profile is
                    // saved.
                    _profile.ImageName = await ImageService.UploadProfileImage(_profileImageStream);
                    _profileImageStream.Dispose();
                    _profileImageStream = null;
                }

                var createdProfile = false;
                using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
                {
                    var profileService = scope.Resolve<IProfileService>();
                    // The service's boolean result decides between completing sign-up and showing
                    // an error.
                    createdProfile = await profileService.UpdateProfileAsync(_profile);
                }

                if (createdProfile)
                {
                    Settings.UserId = _profile.Id;
                    // Android awaits registration; iOS calls a synchronous method; any other
                    // platform registers nothing.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        await App.NotificationsRegisterer.RegisterForNotificationsAsync();
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        App.NotificationsRegisterer.RegisterForNotifications();
                    }

                    // App settings are saved with the orientation and gender just taken from the
                    // form.
                    using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
                    {
                        var settingsService = scope.Resolve<ISettingsService>();
                        await settingsService.UpdateAppSettingsAsync(_profile.Orientation, _profile.Gender);
                    }

                    RalsalioManager.DefaultManager.LoggedInUserProfile = CreateStoredLoggerInUserProfile();
                    RalsalioManager.DefaultManager.IsInAuthenticationProgress = false;

                    Analytics.TrackEvent("User Sign Up");
                    // As on the terms-only path, the page leaves by whichever way it was shown.
                    if (Navigation.ModalStack.Count > 0)
                    {
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // A false result re-enables the buttons so the user can retry with the same
                    // form.
                    acceptButton.IsEnabled = true;
                    declineButton.IsEnabled = true;
                    signUpError.Text = "There was an issue with the sign up process";
                    Analytics.TrackEvent("There was an issue with the sign up process");

                }
            }
            catch (Exception ex)
            {
                acceptButton.IsEnabled = true;
                declineButton.IsEnabled = true;
                signUpError.Text = "There was an issue with the sign up process";

                ErrorLoggingService.LogError(ex);
                Analytics.TrackEvent("There was an issue with the sign up process");
            }
        }

        /// <summary>
        /// Finishes sign-in when the profile was already complete: CheckAndUpdateProfile saved it,
        /// so only the user id, notifications, settings and the manager's profile remain.
        /// </summary>
        private async void OnTermsAcceptedOnly(object sender, EventArgs e)
        {
            acceptButton.IsEnabled = false;
            declineButton.IsEnabled = false;
            try
            {
                // Stored again here for the reset path, which does not store it before reaching
                // the terms.
                Settings.UserId = _profile.Id;
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    await App.NotificationsRegisterer.RegisterForNotificationsAsync();
                }
                else if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    App.NotificationsRegisterer.RegisterForNotifications();
                }

                using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
                {
                    var settingsService = scope.Resolve<ISettingsService>();
                    await settingsService.UpdateAppSettingsAsync(_profile.Orientation, _profile.Gender);
                }

                // Rebuilt from _profile so the manager holds the current values.
                RalsalioManager.DefaultManager.LoggedInUserProfile = CreateStoredLoggerInUserProfile();
                RalsalioManager.DefaultManager.IsInAuthenticationProgress = false;

                Analytics.TrackEvent("User Sign Up");
                // Closes the page the same way as OnSignUpClicked: modally if any modal is open,
                // otherwise from the navigation stack.
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                // The buttons are re-enabled so acceptance can be retried.
                signUpError.Text = "There was an issue with the sign up process";
                declineButton.IsEnabled = true;
                acceptButton.IsEnabled = true;

                ErrorLoggingService.LogError(ex);
                Analytics.TrackEvent("There was an issue with the sign up process");
            }
            finally{ 

                // Clears the busy state and shared flag whether acceptance worked or failed.
                ToggleAuthenticationFlag(false);
            }
        }

        /// <summary>
        /// Copies _profile into the stored profile shape, adding a photo path resolved from the
        /// image name.
        /// </summary>
        private StoredLoggedInUserProfile CreateStoredLoggerInUserProfile()
        {

            // Resolved from the current image name, so this must run after any upload has set it.
            var profileImagePath = ImageService.GetProfileImagePath(_profile.ImageName);
            return new StoredLoggedInUserProfile() {
                Age = _profile.Age, 
                Description = _profile.Description, 
                Diet = _profile.Diet, 
                Email = _profile.Email, 
                Gender = _profile.Gender, 
                Id = _profile.Id, 
                ImageName = _profile.ImageName, 
                IsOnline = _profile.IsOnline, 
                Orientation = _profile.Orientation, 
                Username = _profile.Username, 
                ProfilePhotoURI = profileImagePath, 
                ObjectId = _profile.ObjectId 
            };
        }

        /// <summary>
        /// Opens another instance of this page modally, with no warning message.
        /// </summary>
        async public void OnLoginStackTapped(object sender, EventArgs e)
        {

            await Navigation.PushModalAsync(new LoginPage());
        }

        /// <summary>
        /// Lets the user pick a profile photo once both photo and storage-read permissions are
        /// granted.
        /// </summary>
        async void buttonImagePicker_Clicked(object sender, EventArgs e)
        {
            try
            {
                var photosStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
                var readStorageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                // If either permission is missing, both are requested, and both must end up
                // granted to continue.
                if (photosStatus != PermissionStatus.Granted  || readStorageStatus != PermissionStatus.Granted)
                {
                    photosStatus = await Permissions.RequestAsync<Permissions.Photos>();
                    readStorageStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

                if (photosStatus == PermissionStatus.Granted && readStorageStatus == PermissionStatus.Granted)
                {
                    // The picker scales the photo to medium size and recompresses it, without
                    // metadata.
                    var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                        CompressionQuality = 42,
                        SaveMetaData = false,
                        ModalPresentationStyle = Plugin.Media.Abstractions.MediaPickerModalPresentationStyle.OverFullScreen
                    });

                    // A null file means the picker was dismissed; the current image and stream are
                    // kept.
                    if (file == null)
                        return;

                    // The preview opens its own stream from the file each time it loads, separate
                    // from the stream kept for upload.
                    profileImage.Source = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });
                    // This stream is held until sign-up uploads it; picking again disposes the
                    // previous one.
                    _profileImageStream?.Dispose();
                    // This stream is the one OnSignUpClicked uploads.
                    _profileImageStream = file.GetStream();
                    imageMissingLabel.IsVisible = false;
                    
                }
                else
                {
                    // On denial the user is alerted and then sent to the app's system settings
                    // page to grant access.
                    await DisplayAlert("Permissions Denied", "Unable to take or pick photos.", "OK");
                    //Gets them to App Settings for them to grant the permissions
                    AppInfo.ShowSettingsUI();

                    Analytics.TrackEvent("Photos permissions denided");


                }
            }
            catch (Exception ex)
            {
                // Permission or picker errors are logged only; the page shows nothing.
                ErrorLoggingService.LogError(ex);
            }
        }

        /// <summary>
        /// Runs the same checks as OnSignUpClicked but saves nothing; it only moves on to the terms
        /// panel, where accepting saves the form.
        /// </summary>
        private void OnSignUpContinueClicked(object sender, EventArgs e)
        {
            //Validate profile fields
            if (!userNameValidator.IsValid |
                dietPicker.SelectedIndex < 0 |
                !emailRequiredValidator.IsValid |
                !descriptionValidator.IsValid |
                (profileImage.Source == null) |
                !dietTypeValidator.IsValid)
                return;

            // The accept button already carries OnSignUpClicked from CheckAndUpdateProfile, so
            // accepting the terms then saves the form.
            ShowThirdPage();
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it cannot leave the page;
        /// leaving happens through decline or successful sign-up.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        /// <summary>
        /// Declining the terms signs the user out and then resets the page through ShowFirstPage,
        /// which signs out as well.
        /// </summary>
        private async void declineButton_Clicked(object sender, EventArgs e)
        {
            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                var loginService = scope.Resolve<ILoginService>();
                await loginService.Logout();
            }

            // Resets the panels, handlers and profile as if sign-in had been cancelled.
            ShowFirstPage(sender, e);
        }
    }
}
