/*
 * Declares chat-message queries keyed by a from and to user id pair, a parameterless distinct
 * listing, and a synchronous thread deletion by the other party's id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralsalio.Models;

namespace Ralsalio.Interfaces
{
	public interface IFileService
	{
        void DeleteChatMessageThread(string otherPartyUserId);
		Task<int> GetChatMessageCountForUsersAsync(string fromUserId, string toUserId);      
        Task<List<ChatMessage>> GetChatMessageListAsync(string fromUserId, string toUserId);
        Task<List<Message>> GetDistinctChatMessageListAsync();
        Task<List<ChatMessage>> GetRecentChatMessageListAsync(string fromUserId, string toUserId);
    }
}
