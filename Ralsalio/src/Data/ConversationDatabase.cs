/*
 * Stores chat messages as ChatItem rows in a local SQLite database through an async connection.
 * The constructor opens the file and blocks until the table exists. Each other method runs one
 * query, count, insert, update or delete against that table. The conversation queries match both
 * directions between two user ids, so a thread holds the messages either user sent to the other.
 * Errors in the constructor and in the read-status update are logged, not rethrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SQLite;
using Microsoft.WindowsAzure.Storage.Blob;
using Ralsalio.Models;
using Ralsalio.Services.Logging;

namespace Ralsalio.Data
{
    public class ConversationDatabase
    {
        /// <summary>
        /// Stays null if opening fails in the constructor, because that error is only logged.
        /// </summary>
        readonly SQLiteAsyncConnection database;

        public ConversationDatabase(string dbPath)
        {
            try
            {
                // The true argument stores DateTime values such as When as tick counts.
                database = new SQLiteAsyncConnection(dbPath, true);
                // Wait blocks the caller until the table is created, so the other methods can
                // assume it exists.
                database.CreateTableAsync<ChatItem>().Wait();
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        public Task<List<ChatItem>> GetItemsAsync()
        {
            return database.Table<ChatItem>().ToListAsync();
        }

        public Task<List<ChatItem>> GetConversationAsync(string fromUserId, string toUserId)
        {
            // For users A and B, rows sent A to B and B to A both match, while a row sent A to C
            // does not.
            return database.Table<ChatItem>().Where(i => 
                (i.ToUserId == toUserId && i.FromUserId == fromUserId) || (i.ToUserId == fromUserId && i.FromUserId == toUserId)
            ).ToListAsync();
        }

        public async Task SetReadStatusForConversation(string fromUserId, string toUserId, bool readStatus)
        {
            try
            {
                var itemsToChange = await database.Table<ChatItem>().Where(i =>
                  (i.ToUserId == toUserId && i.FromUserId == fromUserId) || (i.ToUserId == fromUserId && i.FromUserId == toUserId)
                ).ToListAsync();

                // When nothing matches, the update is skipped.
                if (itemsToChange != null && itemsToChange.Any())
                {
                    itemsToChange.ForEach(i => {
                        i.IsRead = readStatus;
                    });

                    // Writes all the changed rows back in a single call.
                    await database.UpdateAllAsync(itemsToChange);
                }
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
            }
        }

        public Task<List<ChatItem>> GetItemsNotRead()
        {
            // SQLite stores the bool IsRead as an integer, so 0 selects unread rows.
            return database.QueryAsync<ChatItem>("SELECT * FROM [ChatItem] WHERE [IsRead] = 0");
        }

        public Task<int> GetConversationCount(string fromUserId, string toUserId)
        {
            // Counts the same two-way set of rows that GetConversationAsync returns.
            return database.Table<ChatItem>().Where(i => 
                (i.ToUserId == toUserId && i.FromUserId == fromUserId) || (i.ToUserId == fromUserId && i.FromUserId == toUserId)
            ).CountAsync();
        }

        public Task<int> GetConversationForUserCount(string toUserId)
        {
            // Counts only rows addressed to the user, unlike the two-way conversation count.
            return database.Table<ChatItem>().Where(i => i.ToUserId == toUserId).CountAsync();
        }

        public Task<int> SaveChatMessagesAsync(ChatItem chatItem)
        {
            try
            {
                return database.InsertAsync(chatItem);
            }
            catch (Exception ex)
            {
                ErrorLoggingService.LogError(ex);
                // If starting the insert throws, the method returns null instead of a task.
                return null;
            }
        }

        public Task<int> DeleteItemAsync(ChatItem chatItem)
        {
            return database.DeleteAsync(chatItem);
        }

        internal async Task DeleteMessageThreadAsync(string otherPartyUserId)
        {
            // Matches on OtherPartyUserId alone, not on the From/To pair used by the conversation
            // queries.
            await database.Table<ChatItem>().DeleteAsync(i => i.OtherPartyUserId == otherPartyUserId);
        }

        public async Task DeleteAllConversations()
        {
            // Empties the ChatItem table; the table itself remains.
            await database.DeleteAllAsync<ChatItem>();
        }
    }
}
