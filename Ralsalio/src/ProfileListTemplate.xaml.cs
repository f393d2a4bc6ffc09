/*
 * Lays out a profile view's bottom toolbar around the device's safe-area insets and handles its
 * taps. Block or report goes through a profile service resolved from a container scope. Chat opens
 * a message page with the logged-in user's details, and edit opens profile editing. Layout is
 * redone only when the size changes, and the bottom offset is measured once and then reused.
 */
using Autofac;
using System;
using System.Linq;
using Ralsalio.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ProfileListTemplate : ProfileTemplateBase
    {
        /// <summary>
        /// Cached bottom offset. A value of 0 means it is not yet measured, so the next layout
        /// reads fieldsContainer.Height.
        /// </summary>
        double _bottomRowStackLayoutPadding = 0;

        public ProfileListTemplate()
        {
            InitializeComponent();
        }

        double width; 
        double height;
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // OnSizeAllocated can fire repeatedly with the same size, so this comparison skips
            // redundant relayouts.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;
                //there is a scenario that it called twice before the toolBarGrid being initilized causing a crash and wrong layout
                if (toolBarGrid == null)
                    return;

                // A bottom padding of 10 is used when the device reports no bottom inset.
                toolBarGrid.Padding = new Thickness(SafeInsets.Left, 0, 0, SafeInsets.Bottom > 0 ? SafeInsets.Bottom : 10); ;
                // For example, a first pass with fieldsContainer 120 tall gives 120, and later
                // passes keep 120 even if the container resizes. A measured 0 stays unset and is
                // measured again.
                var bottomAdd = _bottomRowStackLayoutPadding == 0 ? fieldsContainer.Height : _bottomRowStackLayoutPadding;
                // A negative bottom margin extends the row down by bottomAdd, and the matching top
                // padding below offsets its content by that amount plus the inset.
                bottomRowStackLayout.Margin = new Thickness(0, 0, 0, -bottomAdd);
                bottomRowStackLayout.Padding = new Thickness(this.SafeInsets.Left, bottomAdd + this.SafeInsets.Bottom, 0, 0);

                _bottomRowStackLayoutPadding = bottomAdd;
            }
        }


        async void BlockTapTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            var userId = ((TappedEventArgs)e).Parameter?.ToString();

            if (string.IsNullOrEmpty(userId))
                return;

            // The result is the chosen button's text, so Cancel or dismissal matches neither
            // branch and does nothing.
            var reportOrBlock = await Application.Current.MainPage.DisplayActionSheet("Block or report user", "Cancel", null, "Report", "Block");

            using (var scope = IoC.AppContainer.Container.BeginLifetimeScope())
            {
                var profileService = scope.Resolve<IProfileService>();

                if (reportOrBlock == "Block")
                {
                    profileService.BlockUser(userId);
                    // Sent before popping so subscribers can refresh the user list.
                    MessagingCenter.Send(this, "ForceUpdateUserList");
                    await this.Navigation.PopAsync();
                    return;
                }

                if (reportOrBlock == "Report")
                {
                    profileService.ReportUser(userId);
                    await Application.Current.MainPage.DisplayAlert("Report user", "This profile has been reported and will be reviewed", "Close");
                }
            }
        }

        async void ChatTapTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            var toUserId = ((TappedEventArgs)e).Parameter?.ToString();

            if (string.IsNullOrEmpty(toUserId))
                return;
            // This is null when the user is missing from the cached list.
            var theOtherUSerName = RalsalioManager.DefaultManager.AllProfilesList.Where(p => p.Id == toUserId)?.FirstOrDefault()?.Username;
            try
            {
                var loggedInUserProfile = RalsalioManager.DefaultManager.LoggedInUserProfile;

                // With no logged-in profile there is no sender, so the tap is ignored.
                if (loggedInUserProfile == null)
                    return;

                await this.Navigation.PushAsync(new ChatMessagesListPage(toUserId, loggedInUserProfile.Username, loggedInUserProfile.Id, loggedInUserProfile.ProfilePhotoURI, theOtherUSerName), true);
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, because an exception escaping an async
                // void handler is unobserved.
                Services.Logging.ErrorLoggingService.LogError(ex);
            }
        }


        async void EditProfile_TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new ProfileEdit());
        }
    }
}
