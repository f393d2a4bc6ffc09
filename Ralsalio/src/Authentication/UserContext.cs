/*
 * Holds the signed-in user's identity, address and token values as plain properties with no
 * behaviour of their own; a new instance has every string null and IsLoggedOn false until
 * something fills it in.
 */
namespace Ralsalio.Authentication
{
    public class UserContext
    {
        /// <summary>
        /// Every setter is internal, so only code in the same assembly can assign these values,
        /// while any caller can read them.
        /// </summary>
        public string Name { get; internal set; }
        public string UserIdentifier { get; internal set; }
        public bool IsLoggedOn { get; internal set; }
        public string GivenName { get; internal set; }
        public string FamilyName { get; internal set; }
        public string Province { get; internal set; }
        public string PostalCode { get; internal set; }
        public string Country { get; internal set; }
        public string EmailAddress { get; internal set; }
        public string JobTitle { get; internal set; }
        public string StreetAddress { get; internal set; }
        public string City { get; internal set; }
        public string AccessToken { get; internal set; }
        public string IdToken { get; internal set; }
        public UserContext()
        {
        }
    }
}
