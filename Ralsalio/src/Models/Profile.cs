using System;

namespace Ralsalio.Models
{
    /// <summary>
    /// A member's profile as the backend stores it; Id comes from BaseDataObject.
    /// </summary>
    public class Profile : BaseDataObject
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public int? Age { get; set; }
        /// <summary>
        /// "Male", "Female" or "Other".
        /// </summary>
        public string Gender { get; set; }
        /// <summary>
        /// "Straight", "Gay", "Lesbian", "Bi" or "Other".
        /// </summary>
        public string Orientation { get; set; }
        /// <summary>
        /// "Vegan" or "Vegetarian".
        /// </summary>
        public string Diet { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Blob name in the profile image container.
        /// </summary>
        public string ImageName { get; set; }
        public bool IsOnline { get; set; }
        /// <summary>
        /// The sign-in service's object id of the member.
        /// </summary>
        public Guid? ObjectId { get; set; }
        public DateTime? LastActivityDateTime { get; set; }
        public string QueuedMessagesName { get; set; }
        public bool TestUser { get; set; }
    }
}
