/*
 * Wraps Xamarin.Forms MessagingCenter for app-wide events: new unread message, cleared unread
 * count, message sent, app resume and app sleep. Each Send method pairs with a Subscribe method
 * through the same message string and the same sender and argument types, which is what
 * MessagingCenter matches on. A renamed string or changed type on one side stops delivery without
 * any error. Subscribers receive messages from any MessagingService instance, since no sender
 * filter is given.
 */
using System;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Xamarin.Forms;

namespace Ralsalio.Services
{
    public class MessagingService : IMessagingService
    {
        /// <summary>
        /// chatMessage defaults to null, so subscribers to this message must handle a null
        /// argument.
        /// </summary>
        public void SendNewUnreadMessage(ChatMessage chatMessage = null)
        {
            MessagingCenter.Send(this, "NewUnreadMessage", chatMessage);
        }

        public void SubscribeToNewUnreadMessage(object subscriber, Action<object, ChatMessage> action)
        {
            MessagingCenter.Subscribe<MessagingService, ChatMessage>(subscriber, "NewUnreadMessage", action);
        }

        public void SendClearUnreadMessages()
        {
            MessagingCenter.Send(this, "ClearUnreadMessageCount");
        }

        public void SubscribeToClearUnreadMessages(object subscriber, Action<object> action)
        {
            MessagingCenter.Subscribe<MessagingService>(subscriber, "ClearUnreadMessageCount", action);
        }

        public void SendNewSentMessage(ChatMessage lastMessage)
        {
            MessagingCenter.Send(this, "NewMessageSent", lastMessage);
        }

        public void SubscribeToNewSentMessage(object subscriber, Action<object, ChatMessage> action)
        {
            MessagingCenter.Subscribe<MessagingService, ChatMessage>(subscriber, "NewMessageSent", action);
        }

        public void SubscribeToAppResume(object subscriber, Action<object> action)
        {
            MessagingCenter.Subscribe<MessagingService>(subscriber, "OnAppResume", action);
        }

        public void SendOnAppResume()
        {
            MessagingCenter.Send(this, "OnAppResume");
        }

        public void SubscribeToAppSleep(object subscriber, Action<object> action)
        {
            MessagingCenter.Subscribe<MessagingService>(subscriber, "OnAppSleep", action);
        }

        public void SendOnAppSleep()
        {
            MessagingCenter.Send(this, "OnAppSleep");
        }
    }
}
