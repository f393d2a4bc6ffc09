using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ralsalio.Authentication
{
    /// <summary>
    /// Provides Microsoft Graph with an authenticated HTTPClient object containing a JWT token
    /// </summary>
    public class AuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// The scopes and account must match what was used at interactive sign-in, or silent
        /// acquisition cannot use the token cache.
        /// </summary>
        private readonly string[] appScopes;
        /// <summary>
        /// Called for every Graph request. MSAL returns a cached token or refreshes it. When the
        /// user must interact again it throws MsalUiRequiredException, and the Graph call fails
        /// with it.
        /// </summary>
        private readonly IPublicClientApplication publicClientApplication;
        private readonly IAccount account;

        /// <summary>
        /// Constructor for AuthenticationProvider
        /// </summary>
        /// <param name="publicClientApplication">IPublicClientApplication that performs authentication</param>
        /// <param name="scopes">Permission scopes</param>
        /// <param name="account">IAccount account that has siginin informations</param>
        public AuthenticationProvider(IPublicClientApplication publicClientApplication, string[] scopes, IAccount account)
        {
            // Nothing is checked here; a null client or account only fails when the first request
            // is authenticated.
            this.publicClientApplication = publicClientApplication;
            appScopes = scopes;
            this.account = account;
        }

        /// <summary>
        /// Called by the Microsoft Graph SDK when we need to add 
        /// the header for API calls in Mircosoft Graph API.
        /// </summary>
        /// <param name="request">HttpRequestMessage for Graph call.</param>
        /// <returns>Returns a task to await.</returns>
        public async Task AuthenticateRequestAsync(
            HttpRequestMessage request)
        {
            // Get a token for the Microsoft Graph silently
            var authResult = await publicClientApplication.AcquireTokenSilent(appScopes, account).ExecuteAsync();

            // Add the token in the Authorization header
            request.Headers.Add(
                "Authorization",
                authResult.CreateAuthorizationHeader());

        }
    }
}
