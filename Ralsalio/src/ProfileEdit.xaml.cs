/*
 * Lets a user edit their stored profile, change its photo, or delete their account. The
 * constructor fills the form from the profile held by RalsalioManager.DefaultManager. The image
 * picker keeps the chosen file in _profilePhoto until save. Saving copies the form into the
 * profile, uploads any new photo, and sends the update to the profile service. Only after the
 * server accepts it does the page remove the old image, publish the profile, tell other pages to
 * refresh and close. Deleting unregisters notifications, removes the account, logs out either way
 * and opens the login page with a result message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Media;
using Ralsalio.Services;
using Ralsalio.IoC;
using Autofac;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Ralsalio.Services.Logging;

namespace Ralsalio
{
    public partial class ProfileEdit : ContentPage
    {
        /// <summary>
        /// Profile read at construction; the constructor fills the form from it and the save
        /// handler writes the edited values back into it.
        /// </summary>
        readonly StoredLoggedInUserProfile _profile;
        /// <summary>
        /// Photo picked in this session; it stays null until a pick succeeds, and only a non-null
        /// value triggers an upload on save.
        /// </summary>
        Plugin.Media.Abstractions.MediaFile _profilePhoto;

        IProfileService _profileService;
        ILoginService _loginService;

        public ProfileEdit()
        {
            InitializeComponent();

            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                _profileService = scope.Resolve<IProfileService>();
            }

            _profile = RalsalioManager.DefaultManager.LoggedInUserProfile;

            // Without a logged-in profile, the age choices and form fields are left unfilled.
            if (_profile == null)
                return;

            // Fills the age choices with 18 through 98 as strings, because the loop stops before
            // 99.
            for (int a = 18; a < 99; a++)
            {
                agePicker.Items.Add(a.ToString());
            }

            // Editable fields for user profile
            usernameEntry.ValueText = _profile.Username;
            // A missing age leaves the picker without a selection rather than selecting a default
            // entry.
            agePicker.SelectedItem = _profile.Age.HasValue ? _profile.Age.Value.ToString() : null;
            genderPicker.SelectedItem = _profile.Gender;
            orientationPicker.SelectedItem = _profile.Orientation;
            descriptionEntry.ValueText = _profile.Description;
            dietPicker.SelectedItem = _profile.Diet;

            // The stored photo URI replaces the current source only when none is set or the
            // generic placeholder file is shown.
            if (profileImage.Source == null || (string)(profileImage.Source as FileImageSource) == "profile_generic.png")
            {
                profileImage.Source = _profile.ProfilePhotoURI;
            }
        }

        async void OnSaveClicked(object sender, EventArgs args)
        {
            try
            {
                // A profile without an Id is not saved; the finally block still re-enables the
                // button on this early return.
                if (string.IsNullOrEmpty(_profile.Id))
                    return;

                // Disabling the button keeps a second tap from starting another save while this
                // one awaits.
                saveButton.IsEnabled = false;

                _profile.Username = usernameEntry.ValueText;
                // Age is stored as 0 when nothing is selected; otherwise the selected string, such
                // as "25", is converted to 25.
                _profile.Age = agePicker.SelectedItem != null ? Convert.ToInt32(agePicker.SelectedItem) : 0;
                _profile.Gender = genderPicker.SelectedItem?.ToString();
                _profile.Orientation = orientationPicker.SelectedItem?.ToString();
                _profile.Diet = dietPicker.SelectedItem?.ToString();
                _profile.Description = descriptionEntry.ValueText;

                // A new photo is handled only when one was picked. The profile's ImageName is
                // overwritten only after upload succeeds, and the old image is removed only once
                // the server holds the new name.
                string oldImageName = null;
                if (_profilePhoto != null)
                {
                    // Upload new picture.
                    var imageName = await ImageService.UploadProfileImage(_profilePhoto.GetStream());

                    // Set new profile image url
                    oldImageName = _profile.ImageName;
                    // The new URI is built from the name returned by the upload, not from the
                    // local file.
                    _profile.ProfilePhotoURI = ImageService.GetProfileImagePath(imageName);
                    _profile.ImageName = imageName;
                }

                // The shared profile is replaced and other pages are told to refresh only after
                // the server stored the update; else the page stays for another try.
                if (!await _profileService.UpdateProfileAsync(_profile))
                    return;

                // Remove ProfilePhoto if it exits
                await ImageService.RemoveProfileImage(oldImageName);

                // Update LoggedInUserProfile
                RalsalioManager.DefaultManager.LoggedInUserProfile = _profile;

                // Refresh Users lists so the users get updated across pages
                MessagingCenter.Send<ProfileEdit>(this, "ForceUpdateUserList");

                // The finally block runs after this pop, re-enabling the button.
                await Navigation.PopAsync();

            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, "OnSaveClicked");
            }
            finally
            {
                // Runs on success, on early return and after a logged error, so a failed save can
                // be retried.
                saveButton.IsEnabled = true;
            }
        }

        async void ButtonImagePicker_Clicked(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            var photoStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
            var storageReadStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            // Both permissions are requested again if either one is missing, and the results of
            // these requests decide whether the picker opens.
            if (photoStatus != PermissionStatus.Granted || storageReadStatus != PermissionStatus.Granted)
            {
                photoStatus = await Permissions.RequestAsync<Permissions.Photos>();
                storageReadStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            try
            {
                if (photoStatus == PermissionStatus.Granted && storageReadStatus == PermissionStatus.Granted)
                {
                    _profilePhoto = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                        CompressionQuality = 42,
                        SaveMetaData = false,
                        ModalPresentationStyle = Plugin.Media.Abstractions.MediaPickerModalPresentationStyle.OverFullScreen
                    });

                    // A cancelled pick leaves _profilePhoto null, so the next save uploads
                    // nothing.
                    if (_profilePhoto == null)
                        return;

                    // The factory opens a new stream from the picked file each time the image
                    // loads, and the file stays in _profilePhoto for the upload.
                    profileImage.Source = ImageSource.FromStream(() =>
                    {
                        return _profilePhoto.GetStream();
                    });
                }
                else
                {
                    await DisplayAlert("Permissions Denied", "Unable to take or pick photos.", "OK");

                    // Opens the app's settings page so the user can grant the denied permissions.
                    AppInfo.ShowSettingsUI();
                }
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, "ButtonImagePicker_Clicked");
            }
        }

        async void OnDeleteClicked(object sender, EventArgs e)
        {
            // The button is never re-enabled here, because the flow ends on the login page.
            deleteButton.IsEnabled = false;

            // Don't listen for notifications
            if (DeviceInfo.Platform == DevicePlatform.Android)
                await App.NotificationsRegisterer.UnregisterForNotificationsAsync();
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
                App.NotificationsRegisterer.UnregisterForNotifications();


            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                _loginService = scope.Resolve<ILoginService>();

                bool accountDeleteResult = await _loginService.RemoveAccount();

                if (accountDeleteResult == true)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Account deleted");
                }
                else
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Account could not be deleted");
                }

                // If account is deleted or not, logout user
                await _loginService.Logout();

                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("User signed out");

                string alertMessage = accountDeleteResult ? "User account has been successfully deleted" : "Could not delete account. Contact us directly at support@alvotia.com";


                // The login page shows a message chosen by the delete result.
                await Navigation.PushModalAsync(new LoginPage(alertMessage), true);
            }
        }
    }
}
