using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Ralsalio.Helpers;

namespace Ralsalio.Authentication
{
    /// <summary>
    /// APIAuthorizationService provides authenticated access to your Azure Mobile App. 
    /// </summary>
    public class APIAuthorizationService
    {
        /// <summary>
        /// The constructor is private, so Instance is the only way to get this class.
        /// </summary>
        private APIAuthorizationService()
        {
        }

        /// <summary>
        /// Gets the APIAuthorizationService instance
        /// </summary>
        public static APIAuthorizationService Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; by default builds the instance once, even if several threads ask for it at
        /// the same time.
        /// </summary>
        private static readonly Lazy<APIAuthorizationService> lazy = new Lazy<APIAuthorizationService>(() => new APIAuthorizationService());

        /// <summary>
        /// Logs the user into the Azure Mobile App using the Azure Active Directory id token
        /// and stores the resulting authentication token.
        /// </summary>
        public async Task LoginAsync(string idToken)
        {
            // The directory id token is sent under the "access_token" key of the login payload.
            var payload = new JObject
            {
                ["access_token"] = idToken
            };
            await RalsalioManager.DefaultManager.CurrentClient.LoginAsync(MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory, payload);
            // The token is stored only after the login succeeds; if LoginAsync throws, the saved
            // token stays unchanged.
            Settings.AuthToken = RalsalioManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken;
        }

        public async Task LogOutAsync()
        {
            await RalsalioManager.DefaultManager.CurrentClient.LogoutAsync();
        }
    }
}
