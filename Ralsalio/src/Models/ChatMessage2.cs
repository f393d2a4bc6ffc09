/*
 * A plain chat payload with a user id, message text and image name.
 */
namespace Ralsalio.Models
{
    public class ChatMessage2
    {
        public string UserId { get; set; }
        public string Message { get; set; }
        public string ImageName { get; set; }
    }
}
