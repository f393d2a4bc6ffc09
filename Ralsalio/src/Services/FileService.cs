/*
 * Turns message rows stored in App.ConversationDatabase into the chat models the views display.
 * Two methods build a per-message list for one pair of users, and a third groups every stored row
 * by the other party to make one summary per conversation with an unread count. The remaining two
 * pass a count or a delete straight through to the database. The list builders log any exception
 * and return whatever they had built up to that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralsalio.Helpers;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Ralsalio.Services.Logging;
using Xamarin.Forms;

namespace Ralsalio.Services
{
    public class FileService : IFileService
    {
        public async Task<List<ChatMessage>> GetRecentChatMessageListAsync(string fromUserId, string toUserId)
        {
            var chatMessages = new List<ChatMessage>();

            try
            {
                //get list of messages to fromUserId from ToUserId and from ToUserId to fromUserId  
                var listOfMessages = await App.ConversationDatabase.GetConversationAsync(fromUserId, toUserId);

                // The avatar comes from the last inbound row and is shared by every inbound
                // message. If there is no inbound row, or its ToAvatar is null, the Uri is null. A
                // ToAvatar that is not an absolute URI makes the Uri constructor throw, and the
                // catch then returns an empty list.
                var dataToAvatar = new UriImageSource { CachingEnabled = true, Uri = listOfMessages?.Where(i => i.IsInbound)?.LastOrDefault()?.ToAvatar != null ? new Uri(listOfMessages?.Where(i => i.IsInbound)?.LastOrDefault()?.ToAvatar) : null , CacheValidity = TimeSpan.FromDays(5) 
                };
                var dataFromAvatar = new UriImageSource { CachingEnabled = true, Uri = listOfMessages?.Where(i => !i.IsInbound)?.LastOrDefault()?.FromAvatar != null ? new Uri(listOfMessages?.Where(i => !i.IsInbound)?.LastOrDefault()?.FromAvatar) : null, CacheValidity = TimeSpan.FromDays(5)
                };

                // If the database returns null, this loop throws a NullReferenceException and the
                // caller gets the empty list.
                foreach (var item in listOfMessages)
                {
                    ChatUser chatUser;
                    // Inbound rows are attributed to ToUserName and OtherPartyUserId, and outbound
                    // rows to FromUserName and FromUserId. The matching shared avatar goes with
                    // each.
                    if (item.IsInbound)
                    {
                        chatUser = new ChatUser(item.ToUserName, dataToAvatar, item.OtherPartyUserId);
                    }
                    else
                    {
                        chatUser = new ChatUser(item.FromUserName, dataFromAvatar, item.FromUserId);
                    }

                    var newMessage = new ChatMessage(chatUser, item.ToUserId, item.When, item.Body, item.ImageURL, item.IsRead , item.IsInbound);

                    chatMessages.Add(newMessage);
                }

                // The order of the rows from GetConversationAsync is kept one to one, so N rows
                // give N messages.
                return chatMessages;

            }
            catch (Exception ex)
            {
                // Messages added before the failure are still returned, so a caller can get a
                // partial list rather than an error.
                ErrorLoggingService.LogError(ex, nameof(GetRecentChatMessageListAsync));
                return chatMessages;
            }
        }

        /// <summary>
        /// Builds its result through the same steps as GetRecentChatMessageListAsync, so both give
        /// the same list for the same pair of users.
        /// </summary>
        public async Task<List<ChatMessage>> GetChatMessageListAsync(string fromUserId, string toUserId)
        {
            var chatMessages = new List<ChatMessage>();

            try
            {
                //get list of messages to fromUserId from ToUserId and from ToUserId to fromUserId  
                var listOfMessages = await App.ConversationDatabase.GetConversationAsync(fromUserId, toUserId);

                var dataToAvatar = new UriImageSource { CachingEnabled = true, Uri = listOfMessages?.Where(i => i.IsInbound)?.LastOrDefault()?.ToAvatar != null ? new Uri(listOfMessages?.Where(i => i.IsInbound)?.LastOrDefault()?.ToAvatar) : null, CacheValidity = TimeSpan.FromDays(5)
                };
                var dataFromAvatar = new UriImageSource { CachingEnabled = true, Uri = listOfMessages?.Where(i => !i.IsInbound)?.LastOrDefault()?.FromAvatar != null ? new Uri(listOfMessages?.Where(i => !i.IsInbound)?.LastOrDefault()?.FromAvatar) : null, CacheValidity = TimeSpan.FromDays(5)
                };

                foreach (var item in listOfMessages)
                {
                    ChatUser chatUser;
                    if (item.IsInbound)
                    {
                        chatUser = new ChatUser(item.ToUserName, dataToAvatar, item.OtherPartyUserId);
                    }
                    else
                    {
                        chatUser = new ChatUser(item.FromUserName, dataFromAvatar, item.FromUserId);
                    }

                    var newMessage = new ChatMessage(chatUser, item.ToUserId, item.When, item.Body, item.ImageURL, item.IsRead , item.IsInbound);

                    chatMessages.Add(newMessage);
                }

                return chatMessages;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, nameof(GetChatMessageListAsync));
                return chatMessages;
            }
        }

        public async Task<List<Message>> GetDistinctChatMessageListAsync()
        {
            var chatMessages = new List<Message>();

            try
            {
                //get full list of chat messages in local sqlite db
                var listOfMessages = await App.ConversationDatabase.GetItemsAsync();

                //check count
                if (listOfMessages.Any())
                {
                    // Rows whose OtherPartyUserId equals the current user are skipped. GroupBy
                    // keeps rows in the order GetItemsAsync gave them, so each summary comes from
                    // the group's last row. For example, rows A1, B1, A2 give threads A (from A2)
                    // and B (from B1), in that order.
                    var currentUserId = Settings.UserId;
                    //distinct conversations with users other than the currently logged in user, grouped by OtherPartyUserId, taking the last message in each group
                    var query = listOfMessages.Where(u => u.OtherPartyUserId != currentUserId).GroupBy(x => x.OtherPartyUserId).Select(x => new { ToUserName = x.LastOrDefault()?.ToUserName, ToUserId = x.Last().ToUserId, FromUserId = x.Last().FromUserId, Body = x.Last().Body, When = x.Last().When, ToAvatar = x.Last().ToAvatar, OtherPartyUserId = x.Last().OtherPartyUserId, IsRead = x.Last().IsRead }).ToList();

                    // loop the query result
                    foreach (var thread in query)
                    {
                        // A missing avatar gives an image source without a Uri, as in the methods
                        // above, so the thread is still listed.
                        var dataToAvatar = new UriImageSource { CachingEnabled = true, Uri = thread.ToAvatar != null ? new Uri(thread.ToAvatar) : null, CacheValidity = TimeSpan.FromDays(5) };
                        // The thread's user takes ToUserId, not OtherPartyUserId. The badge scans
                        // the whole stored list once per thread: a thread with three rows, two of
                        // them unread, gets a badge of 2.
                        var chatUser = new ChatUser(thread.ToUserName, dataToAvatar, thread.ToUserId);

                        // count of unread messages for tab's badge
                        var unreadBadge = (uint)listOfMessages.Count(c => c.OtherPartyUserId == thread.OtherPartyUserId && c.IsRead == false);

                        // create a new message and add it to list that will be used
                        var chatMessage = new Models.Message(chatUser, unreadBadge, false, thread.When.ToShortDateString(), string.Empty, thread.Body, false, thread.IsRead,  thread.OtherPartyUserId);
                        chatMessages.Add(chatMessage);
                    }
                }

                // An empty database skips the grouping and returns an empty list.
                return chatMessages;
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex, nameof(GetDistinctChatMessageListAsync));
                return chatMessages;
            }
        }

        /// <summary>
        /// Unlike the list methods, there is no try/catch here, so a database exception reaches the
        /// caller.
        /// </summary>
        public async Task<int> GetChatMessageCountForUsersAsync(string fromUserId, string toUserId)
        {
            return await App.ConversationDatabase.GetConversationCount(fromUserId, toUserId);
        }

        /// <summary>
        /// The returned task is discarded. This method returns before the deletion finishes, and
        /// the caller never sees a failure.
        /// </summary>
        public void DeleteChatMessageThread(string otherPartyUserId)
        {
            //delete thread
            _ = App.ConversationDatabase.DeleteMessageThreadAsync(otherPartyUserId);
        }
    }
}
