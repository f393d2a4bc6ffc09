using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Ralsalio.Custom.Extensions;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Chat;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.Services;
using Ralsalio.Services.Logging;
using Xamarin.Forms;

namespace Ralsalio
{
    /// <summary>
    /// The app's one backend client, the cached people lists, the signed-in profile and the chat
    /// connection with its receive path.
    /// </summary>
    public class RalsalioManager
    {
        const string LoggedInUserProfileKey = "LoggedInUserProfile";
        const string ChatUserProfilesKey = "ChatUserProfiles";

        static readonly object chatServicesLock = new object();

        /// <summary>
        /// The chat service that the receive handler is attached to; the container holds one.
        /// </summary>
        static IChatServices _chatServices;

        /// <summary>
        /// Created on first use, so an ApplicationURL set before the app starts is the one used.
        /// </summary>
        readonly Lazy<MobileServiceClient> _client = new Lazy<MobileServiceClient>(() => new MobileServiceClient(Constants.ApplicationURL));

        bool _isAppSleeping;

        /// <summary>
        /// The save of the last message received; the next one waits for it.
        /// </summary>
        Task _receiving = Task.CompletedTask;

        public static RalsalioManager DefaultManager { get; } = new RalsalioManager();

        public MobileServiceClient CurrentClient => _client.Value;

        public List<User> UsersList { get; set; } = new List<User>();

        public List<User> DashboardUsers { get; set; } = new List<User>();

        public List<Profile> AllProfilesList { get; set; } = new List<Profile>();

        public bool IsInAuthenticationProgress { get; set; }

        /// <summary>
        /// Kept as JSON in the application properties so it survives a restart. Each read returns a
        /// new copy, so a change counts once it is assigned back.
        /// </summary>
        public StoredLoggedInUserProfile LoggedInUserProfile
        {
            get { return Read<StoredLoggedInUserProfile>(LoggedInUserProfileKey); }
            set { Store(LoggedInUserProfileKey, value); }
        }

        /// <summary>
        /// Stored like LoggedInUserProfile; an empty list when none is stored.
        /// </summary>
        public List<StoredChatUserProfile> ChatUserProfiles
        {
            get { return Read<List<StoredChatUserProfile>>(ChatUserProfilesKey) ?? new List<StoredChatUserProfile>(); }
            set { Store(ChatUserProfilesKey, value); }
        }

        static T Read<T>(string key)
        {
            return Application.Current.Properties.TryGetValue(key, out object json) ? JsonConvert.DeserializeObject<T>(json.ToString()) : default(T);
        }

        static void Store(string key, object value)
        {
            Application.Current.Properties[key] = JsonConvert.SerializeObject(value);
            // Not awaited, like the settings save in App.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Connects to the chat hub. Right after a new sign-in the connection is rebuilt first, so
        /// that it carries the new session token. Failures are logged, so start, resume and the
        /// pages go on without a connection.
        /// </summary>
        public static async Task ConnectToChatServicesAsync(bool isNewLogin = false)
        {
            try
            {
                var chatServices = GetChatServices();
                if (isNewLogin)
                {
                    chatServices.RefreshConnection();
                }
                await chatServices.ConnectAsync();
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        public static void DisconnecFromChatServices()
        {
            GetChatServices().Disconnect();
        }

        /// <summary>
        /// Resolves the chat service and, once per instance, attaches the receive handler and
        /// follows the app's sleep and resume notices.
        /// </summary>
        static IChatServices GetChatServices()
        {
            var chatServices = AppContainer.Container.Resolve<IChatServices>();
            lock (chatServicesLock)
            {
                if (chatServices != _chatServices)
                {
                    _chatServices = chatServices;
                    chatServices.OnMessageReceived += DefaultManager.ChatServices_OnMessageReceived;
                    var messagingService = AppContainer.Container.Resolve<IMessagingService>();
                    messagingService.SubscribeToAppSleep(DefaultManager, sender => DefaultManager._isAppSleeping = true);
                    messagingService.SubscribeToAppResume(DefaultManager, sender => DefaultManager._isAppSleeping = false);
                }
            }
            return chatServices;
        }

        void ChatServices_OnMessageReceived(object sender, ChatMessage2 message)
        {
            // The hub raises this off the main thread; the pages that hear of it update the UI. Each
            // message is saved after the one before it, so they are stored in the order they came.
            Device.BeginInvokeOnMainThread(() => _receiving = SaveAfter(_receiving));

            async Task SaveAfter(Task previous)
            {
                await previous;
                await SaveReceivedMessage(message);
            }
        }

        /// <summary>
        /// Stores a message to the signed-in person as an inbound row whose To name and avatar hold
        /// the sender, as FileService reads them. Then it tells the open chat and the lists, and
        /// raises a device notification while the app sleeps.
        /// </summary>
        async Task SaveReceivedMessage(ChatMessage2 message)
        {
            try
            {
                var senderProfile = await GetChatUserProfileAsync(message.UserId);
                var senderAvatar = ImageService.GetProfileImagePath(senderProfile?.ImageName);
                var imageURL = string.IsNullOrEmpty(message.ImageName) ? null : ImageService.GetConversationImagePath(message.ImageName);
                var chatItem = new ChatItem
                {
                    // A photo is stored as "Media", as the sender stores it.
                    Body = imageURL == null ? message.Message : "Media",
                    ImageURL = imageURL,
                    ToUserName = senderProfile?.Username,
                    FromUserName = senderProfile?.Username,
                    FromUserId = message.UserId,
                    OtherPartyUserId = message.UserId,
                    FromAvatar = senderAvatar,
                    ToAvatar = senderAvatar,
                    IsInbound = true,
                    ToUserId = Settings.UserId,
                    When = DateTime.Now,
                    IsRead = false
                };
                await App.ConversationDatabase.SaveChatMessagesAsync(chatItem);

                AppContainer.Container.Resolve<IMessagingService>().SendNewUnreadMessage(chatItem.ConvertToChatMessage(true));
                SetNotificationBadgeAndVibrate();
                if (_isAppSleeping)
                {
                    DependencyService.Get<INotifications>().SendLocalNotification(chatItem.Body, message.UserId, senderProfile?.Username);
                }
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        /// <summary>
        /// The profile of a person the signed-in one chats with: one the app holds, else the
        /// backend's.
        /// </summary>
        public async Task<Profile> GetChatUserProfileAsync(string userId)
        {
            return ChatUserProfiles.FirstOrDefault(p => p.Id == userId)
                ?? AllProfilesList.FirstOrDefault(p => p.Id == userId)
                ?? await AppContainer.Container.Resolve<IProfileService>().GetProfileByIdAsync(userId);
        }

        /// <summary>
        /// The backend has no call of its own for this, so the signed-in profile is read, stamped
        /// and saved back through the profile update. Failures are only logged.
        /// </summary>
        public async Task UpdateUserLastActivityTimeStamp()
        {
            try
            {
                var profileService = AppContainer.Container.Resolve<IProfileService>();
                var profile = await profileService.GetProfileByIdAsync(Settings.UserId);
                if (profile != null)
                {
                    profile.LastActivityDateTime = DateTime.UtcNow;
                    await profileService.UpdateProfileAsync(profile);
                }
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        /// <summary>
        /// Removes the notifications shown on the device and asks the backend to clear the
        /// signed-in person's pending ones.
        /// </summary>
        public async Task ClearNotifications()
        {
            DependencyService.Get<INotificaitonCancel>().CancelAllNotifications();
            await NotificationService.ClearNotification();
        }

        /// <summary>
        /// Tells the people list to refresh its unread badges. Device notifications call this
        /// after posting, off the main thread; they vibrate on their own.
        /// </summary>
        public void SetNotificationBadgeAndVibrate()
        {
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "BadgeTextChanged"));
        }
    }
}
