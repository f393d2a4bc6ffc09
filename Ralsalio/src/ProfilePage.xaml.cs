/*
 * Shows one user's profile, which may be the signed-in user's own. The constructor resolves the
 * services and picks which action areas to show, based on whether the viewed id matches the stored
 * user id and whether the page was opened from chat. OnAppearing sets padding from the iOS
 * safe-area insets, loads the profile and chat message count, fills the labels, formats the
 * distance and loads the photo. It then starts a background loop that animates the photo until
 * OnDisappearing clears the shared flag. The tap handlers open chat, block or report the user, or
 * open the edit page.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Ralsalio.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Ralsalio.Interfaces;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Services;
using Ralsalio.Services.Logging;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Milliseconds passed to ScaleTo and FadeTo, so each animation step lasts 10.5 seconds.
        /// </summary>
        private const int AnimationDuration = 10500;

        /// <summary>
        /// Read by the AnimateIn loop off the main thread: OnAppearing sets it true and
        /// OnDisappearing sets it false.
        /// </summary>
        bool _animate;
        Task _animation;

        string _toUserId;

        Profile _profile;

        private string _currentUserId;

        private string _distance;

        /// <summary>
        /// Keeps the padding worked out on the first appearance, so later appearances reuse it
        /// instead of reading the container height again.
        /// </summary>
        double _bottomRowStackLayoutPadding;

        readonly IProfileService _profileService;
        readonly IFileService _fileService;

        public ProfilePage(string userId, string distance, bool isComingFromChatPage = false)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            _toUserId = userId;
            _currentUserId = Settings.UserId;
            _distance = distance;

            // Both services are kept in readonly fields for the whole life of the page.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _profileService = scope.Resolve<IProfileService>();
                _fileService = scope.Resolve<IFileService>();
            }

            // On the user's own profile, chat and block are hidden and edit is shown; on anyone
            // else's, the reverse. From the chat page, chat and edit are hidden in both cases.
            if (!isComingFromChatPage)
            {
                chatLayout.IsVisible = (_toUserId != _currentUserId);
                editProfileStackLayout.IsVisible = (!this.chatLayout.IsVisible);
                blockLayout.IsVisible = (_toUserId != _currentUserId);
            }
            else
            {
                chatLayout.IsVisible = false;
                editProfileStackLayout.IsVisible = false;
                blockLayout.IsVisible = (_toUserId != _currentUserId);
            }

            Analytics.TrackEvent("Profile page initialized");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var safeInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            // The bottom padding uses the safe-area inset when it is positive, and 10 otherwise.
            this.toolBarGrid.Padding = new Thickness(safeInsets.Left, 0, 0, safeInsets.Bottom > 0 ? safeInsets.Bottom : 10);

            // A negative bottom margin is offset by an equal top padding. For example, a container
            // height of 300 gives a margin of -300 and a top padding of 300 plus the inset.
            double padding = _bottomRowStackLayoutPadding == 0 ? this.fieldsContainer.Height : _bottomRowStackLayoutPadding;
            bottomRowStackLayout.Margin = new Thickness(0, 0, 0, -padding);
            bottomRowStackLayout.Padding = new Thickness(safeInsets.Left, padding + safeInsets.Bottom, 0, 0);
            _bottomRowStackLayoutPadding = padding;

            _profile = await _profileService.GetProfileByIdAsync(_toUserId, false);

            if (_profile == null)
            {
                // With no profile, the labels stay unset and the animation loop is never started.
                return;
            }

            var chatMessageCount = await _fileService.GetChatMessageCountForUsersAsync(_currentUserId, _toUserId);
            Title = _profile.Username;
            chatBubbleLabel.Text = chatMessageCount.ToString();

            headerUsername.Text = _profile.Username;
            UserDescription.Text = _profile.Description;

            // Age is shown empty when it is 0 or null.
            this.labelAge.Text = _profile.Age == 0 || _profile.Age == null ? "" : _profile.Age.ToString();
            this.labelGender.Text = _profile.Gender;
            this.labelOrientation.Text = _profile.Orientation;
            this.labelDiet.Text = _profile.Diet;

            // The distance string is read as miles. For example, "0.3" rounds to 0, so it becomes
            // 0.3 × 5280 = 1584 feet; "1.4" rounds to 1 mile; "2.6" rounds to 3 miles.
            var rawDistance = Convert.ToDecimal(_distance);
            var distance = Math.Round(rawDistance, 0);
            var distanceDefinition = string.Empty;
            if (distance < 1)
            {
                distance = Math.Round(rawDistance * 5280, 0);
                // The unit is plural unless the value is exactly 1.
                distanceDefinition = distance > 1 | distance == 0 ? "feet" : "foot";
            }
            else if (distance == 1)
            {
                distanceDefinition = "mile";
            }
            else if (distance > 1)
            {
                distanceDefinition = "miles";
            }

            this.distanceLayout.IsVisible = (_toUserId != _currentUserId);

            DistanceLabel.Text = $"{distance} {distanceDefinition} away";

            var imageUrl = ImageService.GetProfileImagePath(_profile.ImageName);
            this.img.Source = new UriImageSource
            {
                CachingEnabled = true,
                CacheValidity = new TimeSpan(5, 0, 0, 0),
                Uri = new Uri(imageUrl)
            };

            // Setting the same Content back after clearing it makes the page lay out its views
            // again.
            var content = this.Content;
            this.Content = null;
            this.Content = content;

            // The loop in AnimateIn runs until OnDisappearing clears this flag; a loop that has not
            // yet seen it cleared goes on, so no second one starts. The task is deliberately not
            // awaited.
            _animate = true;
            if (_animation == null || _animation.IsCompleted)
                UXDivers.Artina.Shared.TaskExtensions.Forget(_animation = AnimateIn());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _animate = false;
        }

        public Task AnimateIn()
        {
            // Each pass waits for one whole cycle on the main thread, about 21 seconds (two
            // 10.5-second steps). The flag is checked only between cycles, so the loop can run for
            // up to one more cycle after the page disappears.
            return Task.Run(async () =>
            {
                while (_animate)
                {
                    await Device.InvokeOnMainThreadAsync(AnimateBackgroundImage);
                }
            });
        }

        async Task AnimateBackgroundImage()
        {
            await img.ScaleTo(1.05, AnimationDuration, Easing.SinInOut);

            // LayoutTo moves the image back to the origin, at its current size, over 250 ms while
            // the fade and the scale run.
            await Task.WhenAll(
                img.FadeTo(1, AnimationDuration, Easing.SinInOut),
                img.LayoutTo(new Rectangle(new Point(0, 0), new Size(img.Width, img.Height)), 250),
                img.FadeTo(0.9, AnimationDuration, Easing.SinInOut),
                img.ScaleTo(1.15, AnimationDuration, Easing.SinInOut));
        }

        private async void ChatTapTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                // Nothing happens when no user is signed in. Exceptions are logged rather than
                // rethrown, because this handler returns void.
                var profile = RalsalioManager.DefaultManager.LoggedInUserProfile;
                if (profile == null)
                {
                    return;
                }
                await Navigation.PushAsync(new ChatMessagesListPage(_profile.Id, profile.Username, profile.Id, profile.ProfilePhotoURI), true);
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        private async void BlockTapTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            const string blockUserButtonText = "Block";
            const string reportUserButtonText = "Report";

            var action = await DisplayActionSheet("Block or report user", "Cancel", blockUserButtonText, reportUserButtonText);

            // Cancel, or dismissing the sheet, matches no case, so nothing happens.
            switch (action)
            {
                case blockUserButtonText:
                    _profileService.BlockUser(this._toUserId);
                    // Subscribers to this message refresh their user lists, and the page then
                    // closes itself because it shows the blocked user.
                    MessagingCenter.Send(this, "ForceUpdateUserList");
                    await Navigation.PopAsync();
                    break;
                case reportUserButtonText:
                    _profileService.ReportUser(this._toUserId);
                    await DisplayAlert("Report user", "This profile has been reported and will be reviewed", "Close");
                    break;
            }
        }

        private async void EditProfile_TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Opens the edit page; the tap area for it is visible only on the user's own profile.
            await this.Navigation.PushAsync(new ProfileEdit());
        }
    }
}
