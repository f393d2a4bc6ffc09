using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Ralsalio.Interfaces.Chat;
using Ralsalio.Models;
using Ralsalio.Services.Logging;

namespace Ralsalio.Services.Chat
{
    /// <summary>
    /// The SignalR connection to the backend's "ChatHub", authenticated with the signed-in user's
    /// mobile service token. One shared instance; RefreshConnection replaces the connection after a
    /// new sign-in.
    /// </summary>
    public class ChatServices : IChatServices
    {
        private HubConnection _hubConnection;
        private IHubProxy _chatHubProxy;

        public event EventHandler<ChatMessage2> OnMessageReceived;
        // No hub call raises this one.
        public event EventHandler<ChatMessage2> OnPushNotificationRequestReceived;
        public event EventHandler<StateChange> OnStateChanged;

        public ChatServices()
        {
            RefreshConnection();
        }

        public bool IsConnected => _hubConnection.State == ConnectionState.Connected;

        public ConnectionState CurrentConnectionState => _hubConnection.State;

        /// <summary>
        /// Throws when the hub cannot be reached or refuses the token.
        /// </summary>
        public async Task ConnectAsync()
        {
            if (!IsConnected)
            {
                await _hubConnection.Start();
            }
        }

        public void Disconnect()
        {
            _hubConnection.Stop();
        }

        /// <summary>
        /// The hub answers true when the message reached at least one live connection of toUserId.
        /// </summary>
        public async Task<bool> SendAsync(string toUserId, string message, string imageName)
        {
            try
            {
                return await _chatHubProxy.Invoke<bool>("Send", toUserId, message, imageName);
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Stops the current connection, if any, and builds a new one that carries the current token;
        /// ConnectAsync starts it.
        /// </summary>
        public void RefreshConnection()
        {
            _hubConnection?.Dispose();
            _hubConnection = new HubConnection(Constants.ApplicationURL);
            _hubConnection.Headers.Add("X-ZUMO-AUTH", RalsalioManager.DefaultManager.CurrentClient.CurrentUser?.MobileServiceAuthenticationToken);
            _chatHubProxy = _hubConnection.CreateHubProxy("ChatHub");
            _chatHubProxy.On<string, string, string>("ReceiveMessage", (userId, message, imageName) =>
                OnMessageReceived?.Invoke(this, new ChatMessage2 { UserId = userId, Message = message, ImageName = imageName }));
            _hubConnection.StateChanged += stateChange => OnStateChanged?.Invoke(this, stateChange);
        }
    }
}
