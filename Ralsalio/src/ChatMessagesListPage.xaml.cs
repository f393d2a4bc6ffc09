/*
 * Runs a one-to-one chat screen. The constructor builds the signed-in user, gets a ChatViewModel
 * from the container's factory and subscribes to incoming messages. OnAppearing pads the bottom
 * row for the iOS safe area, loads the history, scrolls to the last message and only then connects
 * to the chat hub. The tap handlers attach a picked photo, discard it, or open a message's image
 * full screen. NavigateToUser pushes a profile page onto any navigation stack.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Analytics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Ralsalio.Custom;
using Ralsalio.Models;
using Ralsalio.IoC;
using Ralsalio.Interfaces;
using Ralsalio.Views.Messages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Ralsalio
{
    public partial class ChatMessagesListPage : ContentPage
    {
        /// <summary>
        /// Holds the bottom row height once the safe-area inset has been added to it. Zero means it
        /// has not been computed yet.
        /// </summary>
        double _containerGridHeight;
        private readonly IMessagingService _messagingService;

        public ChatMessagesListPage(string toUserId, string loggedInUserName, string loggedInUserId, string loggedInAvatarURI, string toUserName = "")
        {
            InitializeComponent();

            Title = toUserName;
            NavigationPage.SetHasNavigationBar(this, true);

            // The avatar is cached for five days. new Uri throws if loggedInAvatarURI is null or
            // not a valid absolute URI.
            var loggedInAvatar = new UriImageSource()
            {
                CachingEnabled = true,
                CacheValidity = new TimeSpan(5, 0, 0, 0),
                Uri = new Uri(loggedInAvatarURI)
            };

            var loggedInUser = new ChatUser(loggedInUserName, loggedInAvatar, loggedInUserId);
            // The view model and messaging service are both resolved from this scope, which is
            // disposed when the using block ends.
            using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope())
            {
                ChatViewModel.Factory resolver = scope.Resolve<ChatViewModel.Factory>();
                BindingContext = resolver.Invoke(false, toUserId, loggedInUser);

                _messagingService = scope.Resolve<IMessagingService>();
                // Each incoming unread message is appended to the view model bound to this page.
                _messagingService.SubscribeToNewUnreadMessage(this, (sender, newChatMessage) =>
                {
                    (BindingContext as ChatViewModel).AddNewChatMessage(newChatMessage);
                });
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var safeAreaInsets = Page.SafeAreaInsets(On<iOS>());
            buttonsContainer.Padding = new Thickness(0, 0, 0, safeAreaInsets.Bottom);
            // Adds the bottom inset only on the first appearance and stores the result. For a
            // 60-unit row and a 34-unit inset, the row becomes 94 and stays 94 on later
            // appearances, instead of growing each time.
            if (_containerGridHeight == 0)
            {
                containerGrid.RowDefinitions[2].Height = _containerGridHeight = containerGrid.RowDefinitions[2].Height.Value + safeAreaInsets.Bottom;

            }
            else
            {
                containerGrid.RowDefinitions[2].Height = _containerGridHeight;
            }

            Analytics.TrackEvent("Chat window appearing");

            // Scrolls without animation to the message that LoadDataAsync returns. The hub
            // connection only starts after the history has loaded.
            ChatMessage lastMessage = await (BindingContext as ChatViewModel).LoadDataAsync();
            chatMessageList.ScrollTo(lastMessage, ScrollToPosition.MakeVisible, false);

            await (BindingContext as ChatViewModel).ConnectToChatHub();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            var photosStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
            var storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            // Photos permission is requested if either permission is missing. Storage permission
            // is requested separately below.
            if (photosStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                photosStatus = await Permissions.RequestAsync<Permissions.Photos>();
            }

            if (storageStatus != PermissionStatus.Granted)
            {
                storageStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            if (photosStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 42,
                    ModalPresentationStyle = MediaPickerModalPresentationStyle.FullScreen
                });

                // If no file comes back, the text entry is shown again.
                if (file is null)
                {
                    (BindingContext as ChatViewModel).ShowMessageEntry = true;
                    return;
                }

                (BindingContext as ChatViewModel).ImageStream = file.GetStream();
                (BindingContext as ChatViewModel).ShowMessageEntry = false;
                // The factory reopens the file on every read, so the preview uses its own stream
                // rather than the one held by the view model.
                messageImage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
            }
            else
            {
                // After the alert, the app's settings screen is opened so the user can grant
                // access.
                await DisplayAlert("Permissions Denied", "Unable to take or pick photos.", "OK");
                // Tell user that they are not able to take photos.
                AppInfo.ShowSettingsUI();
            }
        }

        /// <summary>
        /// Drops the chosen image and its stream, and brings back the text entry.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            (BindingContext as ChatViewModel).ShowMessageEntry = true;

            (BindingContext as ChatViewModel).ImageStream = null;
            messageImage.Source = null;
        }

        private async void ChatMessageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Assumes every list item is a ChatMessage. Only messages with a non-empty ImageURL
            // open full screen.
            string url = (e.Item as ChatMessage).ImageURL;

            if (!string.IsNullOrEmpty(url))
            {
                await Navigation.PushAsync(new FullScreen(url));
            }
        }

        /// <summary>
        /// Static, so callers without this page can push a profile using their own INavigation.
        /// </summary>
        public static async Task NavigateToUser(string userId, string distance, INavigation navigation)
        {
            await navigation.PushAsync(new ProfilePage(userId, distance, true));
        }
    }
}
