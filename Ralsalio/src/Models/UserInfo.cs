/*
 * Basic account details for a user. Every field, including Birthday, is kept as a string.
 */
namespace Ralsalio.Models
{
    public class UserInfo
    {
        public string Name { get; set; }

        public string ImageUri { get; set; }

        public string Gender { get; set; }

        public string Birthday { get; set; }

        public string Id { get; set; }

        public string Email { get; set; }
    }
}
