/*
 * Holds one conversation-list row as plain settable properties.
 */
namespace Ralsalio.Models
{
    /// <summary>
    /// One row of the conversation list: the other party, the last message and the unread count.
    /// </summary>
    public class Message
    {
        public ChatUser From { get; set; }
        public uint ThreadCount { get; set; }
        public bool HasAttachment { get; set; }
        public string When { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool IsStared { get; set; }
        public bool IsRead { get; set; }
        public string OtherPartyUserId { get; set; }

        /// <summary>
        /// Each argument goes straight into the property of the same name, with no checks, so null
        /// values pass through. ThreadCount is unsigned, so it can't be negative. MessagesViewModel
        /// matches OtherPartyUserId to remove a thread's rows.
        /// </summary>
        public Message(ChatUser from, uint threadCount, bool hasAttachment, string when, string title, string body,
            bool isStared, bool isRead, string otherPartyUserId)
        {
            From = from;
            ThreadCount = threadCount;
            HasAttachment = hasAttachment;
            When = when;
            Title = title;
            Body = body;
            IsStared = isStared;
            IsRead = isRead;
            OtherPartyUserId = otherPartyUserId;
        }
    }
}
