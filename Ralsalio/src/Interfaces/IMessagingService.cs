/*
 * Publish and subscribe contract pairing each Send method with a Subscribe method for app resume,
 * app sleep, clearing unread messages, and new sent or unread chat messages.
 */
using System;

using Ralsalio.Models;

namespace Ralsalio.Interfaces
{
    public interface IMessagingService
    {
        void SendClearUnreadMessages();
        void SendNewSentMessage(ChatMessage lastMessage);
        /// <summary>
        /// The chat message defaults to null, so callers may publish without passing one.
        /// </summary>
        void SendNewUnreadMessage(ChatMessage chatMessage = null);
        void SendOnAppResume();
        void SendOnAppSleep();
        void SubscribeToAppResume(object subscriber, Action<object> action);
        void SubscribeToAppSleep(object subscriber, Action<object> action);
        void SubscribeToClearUnreadMessages(object subscriber, Action<object> action);
        /// <summary>
        /// Message-carrying subscriptions take an Action of sender and ChatMessage; the rest take
        /// only the sender.
        /// </summary>
        void SubscribeToNewSentMessage(object subscriber, Action<object, ChatMessage> action);
        void SubscribeToNewUnreadMessage(object subscriber, Action<object, ChatMessage> action);
    }
}
