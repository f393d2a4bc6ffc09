/*
 * Records one block: which user was blocked, who reported it, and when.
 */
using System;
namespace Ralsalio.Models
{
    public class BlockedUsers
    {
        public int Id { get; set; }
        public string BlockedUserId { get; set; }
        public string ReporterUserId { get; set; }
        public DateTime DateBlocked { get; set; }
    }
}
