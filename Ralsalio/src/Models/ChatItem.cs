/*
 * The SQLite row for one chat message. It holds both parties' names, ids and avatars, plus the
 * body, image link, read flag and direction.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace Ralsalio.Models
{
    public class ChatItem
    {
        /// <summary>
        /// Leave at 0 for new rows; SQLite assigns the value on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ToUserName { get; set; }
        public string FromUserName { get; set; }
        public string FromUserId { get; set; }
        public string ToUserId { get; set; }
        public string FromAvatar { get; set; }
        public string ToAvatar { get; set; }
        public DateTime When { get; set; }
        public string Body { get; set; }
        public string ImageURL { get; set; }
        public bool IsRead { get; set; }
        /// <summary>
        /// Used alone to select a whole thread for deletion.
        /// </summary>
        public string OtherPartyUserId { get; set; }
        public bool IsInbound { get; set; }
    }
}
