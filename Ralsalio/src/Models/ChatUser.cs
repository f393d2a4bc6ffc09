/*
 * Identifies one side of a chat by name, cached avatar image and user id, all set through the
 * constructor.
 */
using Xamarin.Forms;

namespace Ralsalio.Models
{
    public class ChatUser
    {
        public string Name { get; set; }
        public UriImageSource Avatar { get; set; }
        public string UserId { get; set; }

        public ChatUser(string name, UriImageSource avatar, string userId)
        {
            Name = name;
            Avatar = avatar;
            UserId = userId;
        }
    }
}
