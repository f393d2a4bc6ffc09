/*
 * View model for one chat conversation. It loads the history from the file service into an
 * observable list, and it sends new text or photo messages through the chat services. A send runs
 * from the SendMessage command into SendMessageAsync, uploads any photo, and calls SendAsync. When
 * delivery succeeds, it appends the message locally, resets the entry state and saves a record to
 * the conversation database. Connection-state events and each CanSendMessage check write the
 * connection status into ChatServicesNotification.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Chat;
using Ralsalio.Models;
using Ralsalio.Services;
using Xamarin.Forms;

namespace Ralsalio
{
    public class ChatViewModel : ObservableObject, IChatViewModel
    {
        #region Internal Fields
        /// <summary>
        /// Id of the other party, used when sending, loading the history and saving records.
        /// </summary>
        private readonly string _toUserId;
        /// <summary>
        /// Chooses between the recent message list and the full message list in LoadDataAsync.
        /// </summary>
        private readonly bool _useRecent;
        private readonly ChatUser _loggedInUser;
        private readonly IFileService _fileService;
        private readonly IChatServices _chatServices;
        /// <summary>
        /// Profile of the other party, looked up lazily by SaveNewMessage and then reused.
        /// </summary>
        private Profile _incomingProfile;
        /// <summary>
        /// Avatar path built once from the cached profile's image name.
        /// </summary>
        private string _toAvatar;
        private ObservableCollection<ChatMessage> _messages;
        private bool _showMessageEntry = true;
        private bool _showImage;
        private readonly IProfileService _profileService;
        #endregion
        #region Constructors
        /// <summary>
        /// Messages starts empty and stays empty until LoadDataAsync finds stored messages.
        /// </summary>
        public ChatViewModel(bool useRecent, string toUserId, ChatUser loggedInUser,
                                                IChatServices chatService, IMessagingService messagingService,
                                                    IProfileService profileService, IFileService fileService)
                                                             : base(true)
        {
            _loggedInUser = loggedInUser;
            _toUserId = toUserId;
            _useRecent = useRecent;
            _messages = new ObservableCollection<ChatMessage>();
            _chatServices = chatService;

            // Status updates from the chat services reach this model from construction onward.
            _chatServices.OnStateChanged += _chatServices_OnStateChanged;

            _profileService = profileService;
            _fileService = fileService;
        }

        private Stream _imageStream;

        /// <summary>
        /// The picked photo's stream; replacing or clearing it disposes the one before and
        /// re-evaluates CanSendMessage, as a photo alone is enough to send.
        /// </summary>
        public Stream ImageStream
        {
            get { return _imageStream; }
            set
            {
                _imageStream?.Dispose();
                _imageStream = value;
                // Null-conditional because the command only exists after SendMessage has first
                // been read.
                sendMessageCommand?.ChangeCanExecute();
            }
        }

        public ObservableCollection<ChatMessage> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                SetProperty(ref _messages, value);
                OnPropertyChanged(nameof(Messages));
            }
        }

        public bool ShowMessageEntry
        {
            get
            {
                return _showMessageEntry;
            }
            set
            {
                // The entry and the image view are kept opposite, so hiding the entry shows the
                // image and raises ShowImage's change.
                SetProperty(ref _showMessageEntry, value);
                SetProperty(ref _showImage, !value, nameof(ShowImage));
            }
        }

        public bool ShowImage {
            get {
                return _showImage;
            }
            // Assigns without raising a change notification, so bound views see ShowImage change
            // only through ShowMessageEntry.
            set {
                _showImage = value;
            }
        }

        private bool _sendButtonEnabled = true;

        /// <summary>
        /// Turned off for the length of a send, so the button cannot start a second send while one
        /// is in progress.
        /// </summary>
        public bool SendButtonEnabled
        {
            get
            {
                return _sendButtonEnabled;
            }
            set
            {
                _sendButtonEnabled = value;
                OnPropertyChanged(nameof(SendButtonEnabled));
            }
        }

        string messageText;
        /// <summary>
        /// Each edit re-runs CanSendMessage, so the send button follows the typed text.
        /// </summary>
        public string MessageText
        {
            get { return messageText; }
            set
            {
                messageText = value;
                OnPropertyChanged(nameof(MessageText));
                sendMessageCommand.ChangeCanExecute();
            }
        }

        private string _chatServicesNotification = string.Empty;
        public string ChatServicesNotification
        {
            get
            {
                return _chatServicesNotification;
            }
            set
            {
                _chatServicesNotification = value;
                OnPropertyChanged(nameof(ChatServicesNotification));
            }
        }

        /// <summary>
        /// Takes only the per-conversation constructor arguments, so the service parameters are
        /// supplied elsewhere.
        /// </summary>
        public delegate ChatViewModel Factory(bool useRecent, string toUserId, ChatUser loggedInUser);

        #endregion
        #region The Hub

        /// <summary>
        /// Connects through the static manager rather than through the injected chat services.
        /// </summary>
        public async Task ConnectToChatHub()
        {
            await RalsalioManager.ConnectToChatServicesAsync();
        }
        #endregion
        #region Event Handlers

        private void _chatServices_OnStateChanged(object sender, StateChange e)
        {
            SetChatNotificationStatus(e.NewState);
        }

        /// <summary>
        /// Besides answering, this refreshes the status text. For example, when disconnected with
        /// "hi" typed, it returns false and shows the state name. When connected with an empty text
        /// and no photo, it returns false and clears the status.
        /// </summary>
        private bool CanSendMessage(string message)
        {
            SetChatNotificationStatus(_chatServices.IsConnected ? ConnectionState.Connected : _chatServices.CurrentConnectionState);
            return _chatServices.IsConnected && (!string.IsNullOrEmpty(message) || ImageStream != null);
        }

        Command sendMessageCommand;
        public Command SendMessage
        {
            // Created on first read. The string parameter is the message passed in by the binding.
            get { return sendMessageCommand ?? (sendMessageCommand = new Command<string>(SendMessageAsync, CanSendMessage)); }
        }

        private async void SendMessageAsync(string message)
        {
            SendButtonEnabled = false;
            string imageName = null;
            bool delivered;
            // The photo is uploaded before sending, and its name travels with the message. After
            // that, the local copy's text becomes "Media".
            if(ImageStream != null) {
                imageName = await UploadMessageToBlob();
                delivered = await _chatServices.SendAsync(_toUserId, message, imageName);
                message = "Media";
            } else {
                delivered = await _chatServices.SendAsync(_toUserId, message, "");
            }
            
            // On failure the text and the photo are kept, so the user can retry, and the button is
            // enabled again.
            if (!delivered)
            {
                ChatServicesNotification = "Message could not be delivered";
                SendButtonEnabled = true;
                return;
            }
            ChatServicesNotification = string.Empty;
            // The image URL is built only when a photo was uploaded.
            string imageURL = imageName != null ? ImageService.GetConversationImagePath(imageName) : null;
            UpdateMessageList(message, imageURL);
            MessageText = string.Empty; //reset value
            SendButtonEnabled = true;
            // Assigning null through the setter disposes the sent photo's stream.
            ImageStream = null; //reset value
            ShowMessageEntry = true;
            ShowImage = false;
            // The record is saved after the screen is reset, and badge listeners are told only
            // after the save has finished.
            await SaveNewMessage(message, imageURL);
            MessagingCenter.Send<ChatViewModel>(this, "BadgeTextChanged");
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// The profile is found in this order: the cached field, the manager's stored profiles,
        /// then the profile service. If none is found, the method returns without saving anything.
        /// </summary>
        private async Task SaveNewMessage(string message, string imageURL)
        {
            if (_incomingProfile == null)
            {
                _incomingProfile = RalsalioManager.DefaultManager.ChatUserProfiles.FirstOrDefault(c => c.Id == _toUserId);
                if (_incomingProfile == null)
                {
                    _incomingProfile = await _profileService.GetProfileByIdAsync(_toUserId);
                    if (_incomingProfile == null)
                    {
                        return;
                    }
                    // A copy of the fetched profile is added, and the list is written back through
                    // the manager's property.
                    var ChatUserProfileList = RalsalioManager.DefaultManager.ChatUserProfiles;
                    ChatUserProfileList.Add(new StoredChatUserProfile()
                    {
                        Age = _incomingProfile.Age,
                        Description = _incomingProfile.Description,
                        Diet = _incomingProfile.Diet,
                        Email = _incomingProfile.Email,
                        Gender = _incomingProfile.Gender,
                        Id = _incomingProfile.Id,
                        ImageName = _incomingProfile.ImageName,
                        IsOnline = _incomingProfile.IsOnline,
                        LastActivityDateTime = _incomingProfile.LastActivityDateTime,
                        Orientation = _incomingProfile.Orientation,
                        QueuedMessagesName = _incomingProfile.QueuedMessagesName,
                        TestUser = _incomingProfile.TestUser,
                        Username = _incomingProfile.Username
                    });
                    RalsalioManager.DefaultManager.ChatUserProfiles = ChatUserProfileList;
                }
            }
            if (_toAvatar == null)
            {
                _toAvatar = ImageService.GetProfileImagePath(_incomingProfile.ImageName);
            }
            // The record goes out with IsInbound false and IsRead false, and it is stamped with
            // the local time.
            var newChatRecord = new ChatItem
            {
                Body = imageURL == null ? message : "Media", //to avoid issue with adding URI to body text
                ImageURL = imageURL,
                ToUserName = _incomingProfile?.Username,
                FromUserName = _loggedInUser.Name,
                FromUserId = _loggedInUser.UserId,
                OtherPartyUserId = _toUserId,
                FromAvatar = _loggedInUser.Avatar.Uri.AbsoluteUri,
                ToAvatar = _toAvatar,
                IsInbound = false,
                ToUserId = _toUserId,
                When = DateTime.Now,
                IsRead = false
            };
            await App.ConversationDatabase.SaveChatMessagesAsync(newChatRecord);
        }

        private async Task<string> UploadMessageToBlob()
        {
            // From the start, as a retry after a send that was not delivered uploads the same
            // photo again.
            ImageStream.Position = 0;
            // Returns the uploaded image's name, which the caller turns into a URL with
            // GetConversationImagePath.
            return await ImageService.UploadMessageImage(ImageStream);
        }

        private void SetChatNotificationStatus(ConnectionState connectionState)
        {
            // For example, Reconnecting shows "Reconnecting", while Connected shows an empty
            // notification.
            ChatServicesNotification = connectionState == ConnectionState.Connected ? string.Empty : connectionState.ToString();
        }

        private void UpdateMessageList(string message, string imageURL)
        {
            // Appends at the end with the current local time, without re-sorting the list.
            Messages.Add(new ChatMessage(_loggedInUser, _toUserId, DateTime.Now, message, imageURL, false, false));
        }
        #endregion

        /// <summary>
        /// A culture change reloads the conversation from the file service.
        /// </summary>
        protected async override void OnCultureChanged(CultureInfo culture)
        {
            await LoadDataAsync();
        }

        public async Task<ChatMessage> LoadDataAsync()
        {
            List<ChatMessage> messageList;
            if (_useRecent)
            {
                messageList = await _fileService.GetRecentChatMessageListAsync(_loggedInUser.UserId, _toUserId);
            }
            else
            {
                messageList = await _fileService.GetChatMessageListAsync(_loggedInUser.UserId, _toUserId);
            }

            // With an empty result the existing Messages list stays as it is, and the read status
            // is not changed.
            if (messageList.Any())
            {
                // The list is replaced by a new collection sorted by When, oldest first, and the
                // Messages setter raises the change.
                Messages = new ObservableCollection<ChatMessage>(
                            messageList.OrderBy(x => x.When));

                // The conversation is marked read only after stored messages were found.
                await App.ConversationDatabase.SetReadStatusForConversation(_loggedInUser.UserId, _toUserId, true);
            }
            // Returns the newest message, or null when the list is empty.
            return Messages.LastOrDefault();

        }

        /// <summary>
        /// Appends an incoming message as it is, without sorting it or saving it to the database.
        /// </summary>
        public void AddNewChatMessage(ChatMessage chatMessage)
        {
            Messages.Add(chatMessage);
        }
    }
}
