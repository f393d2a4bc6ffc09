/*
 * Converts a stored ChatItem into a ChatMessage for display. The isInboundMessage flag chooses
 * between the To and From fields for the avatar, name and user id of the ChatUser. The avatar is a
 * cached UriImageSource valid for one hour. A null or malformed avatar string makes the Uri
 * constructor throw.
 */
using System;
using Ralsalio.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralsalio.Custom.Extensions
{
    public static class ModelExtensions
    {
        public static ChatMessage ConvertToChatMessage(this ChatItem chatItem, bool isInboundMessage)
        {
            var userImage = new UriImageSource
            {
                CachingEnabled = true,
                Uri = new Uri(isInboundMessage ? chatItem.ToAvatar : chatItem.FromAvatar),
                CacheValidity = new TimeSpan(0, 1, 0, 0, 0)
            };

            return new ChatMessage(
                new ChatUser(isInboundMessage ? chatItem.ToUserName : chatItem.FromUserName,
                userImage,
                isInboundMessage ? chatItem.FromUserId : chatItem.ToUserId),
                chatItem.ToUserId,
                chatItem.When,
                chatItem.Body,
                chatItem.ImageURL,
                chatItem.IsRead,
                chatItem.IsInbound);
        }
    }
}
