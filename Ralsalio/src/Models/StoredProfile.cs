/*
 * Profile variants for locally stored users; both subclasses add nothing beyond the photo URI.
 */
namespace Ralsalio.Models
{
    public class BaseStoredUser : Profile
    {
        public string ProfilePhotoURI { get; set; }
    }

    public class StoredLoggedInUserProfile : BaseStoredUser
    {
    }

    public class StoredChatUserProfile : BaseStoredUser
    {

    }
}
