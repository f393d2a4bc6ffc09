/*
 * Pairs a user id and profile with a nullable distance.
 */
namespace Ralsalio.Models
{
    public class UserLocation
    {
        public string UserId { get; set; }
        public double? Distance { get; set; }
        public Profile Profile { get; set; }
    }
}
