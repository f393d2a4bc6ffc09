/*
 * Declares a SignalR-client chat connection: status queries, connect and disconnect, sending a
 * text and image name to a user id, and events for incoming messages, push requests and state
 * changes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Ralsalio.Models;

namespace Ralsalio.Interfaces.Chat
{
    public interface IChatServices
    {
        bool IsConnected { get; }

        ConnectionState CurrentConnectionState { get; }

        Task ConnectAsync();

        void Disconnect();

        Task<bool> SendAsync(string toUserId, string message, string imageName);

        event EventHandler<ChatMessage2> OnMessageReceived;
        event EventHandler<ChatMessage2> OnPushNotificationRequestReceived;
        /// <summary>
        /// StateChange and ConnectionState here are the SignalR client library's types.
        /// </summary>
        event EventHandler<StateChange> OnStateChanged;

        void RefreshConnection();
    }
}
