/*
 * A display-ready chat message. The constructor copies the raw fields and derives an image source
 * and two availability flags from the image link and the body.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralsalio.Models
{
    public class ChatMessage
    {
        public ChatUser From { get; set; }
        public string ToUserId { get; set; }
        public DateTime When { get; set; }
        public string Body { get; set; }
        public ImageSource ImageSource { get; set; }
        public string ImageURL { get; set; }
        public bool IsImageAvailable { get; set; }
        public bool IsBodyAvailable { get; set; }
        public bool IsRead { get; set; }
        public string UserId { get; set; }
        public bool IsInbound { get; set; }

        public ChatMessage(ChatUser from, string toUserId, DateTime when, string body, string imageURL = null, 
            bool isRead = false, bool isInbound = false)
        {
            From = from;
            ToUserId = toUserId;
            When = when;
            Body = body;

            // A non-empty link becomes a cached UriImageSource valid for five days. The Uri
            // constructor throws on a malformed link.
            ImageSource = string.IsNullOrEmpty(imageURL) ? null : new UriImageSource
            {
                CachingEnabled = true,
                CacheValidity = new System.TimeSpan(5, 0, 0, 0),
                Uri = new System.Uri(imageURL)
            };
            ImageURL = imageURL;
            // For example, an imageURL of "" gives a null ImageSource and IsImageAvailable false,
            // and so does null.
            IsImageAvailable = !string.IsNullOrEmpty(imageURL);

            // The body "Media", which stands for a photo, is treated as absent, as well as a null or
            // empty body.
            IsBodyAvailable = !string.IsNullOrEmpty(body) && body != "Media";
            IsRead = isRead;
            IsInbound = isInbound;
        }
    }
}
