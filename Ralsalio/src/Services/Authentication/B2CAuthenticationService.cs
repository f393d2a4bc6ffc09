using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Ralsalio.Authentication;
using Ralsalio.Interfaces.Authentication;
using Xamarin.Forms;

namespace Ralsalio.Services.Authentication
{
    /// <summary>
    /// Azure AD B2C through MSAL. One public client application, built from Constants when the
    /// service is first resolved, keeps the token cache for the life of the app.
    /// </summary>
    public class B2CAuthenticationService : IB2CAuthenticationService
    {
        private readonly IPublicClientApplication _publicClientApplication;

        public B2CAuthenticationService()
        {
            _publicClientApplication = PublicClientApplicationBuilder.Create(Constants.PublicClientID)
                .WithB2CAuthority(Constants.Authority)
                .WithRedirectUri(Constants.RedirectUri)
                .WithIosKeychainSecurityGroup(Constants.IOSKeyChainGroup)
                .Build();
        }

        /// <summary>
        /// A cached account is signed in silently; without one, or when MSAL needs the user again,
        /// the browser sign-in opens.
        /// </summary>
        public async Task<UserContext> SignInAsync()
        {
            var account = (await _publicClientApplication.GetAccountsAsync()).FirstOrDefault();
            if (account != null)
            {
                try
                {
                    return UpdateUserInfo(await _publicClientApplication.AcquireTokenSilent(Constants.PublicScopes, account).ExecuteAsync());
                }
                catch (MsalUiRequiredException)
                {
                }
            }

            return UpdateUserInfo(await AcquireTokenInteractiveAsync(Constants.Authority));
        }

        /// <summary>
        /// Removes every cached account, so the next sign-in opens the browser again.
        /// </summary>
        public async Task<UserContext> SignOutAsync()
        {
            foreach (var account in await _publicClientApplication.GetAccountsAsync())
            {
                await _publicClientApplication.RemoveAsync(account);
            }

            return new UserContext { IsLoggedOn = false };
        }

        /// <summary>
        /// Runs the password reset flow in the browser; the person is signed in when it completes.
        /// </summary>
        public async Task<UserContext> ResetPasswordAsync()
        {
            return UpdateUserInfo(await AcquireTokenInteractiveAsync(Constants.AuthorityPasswordReset));
        }

        /// <summary>
        /// Reads the id token's claims. B2C gives the sign-in addresses as "emails" and the first is
        /// kept; UserIdentifier is the object id (a GUID).
        /// </summary>
        public UserContext UpdateUserInfo(AuthenticationResult ar)
        {
            string Claim(string type) => ar.ClaimsPrincipal?.FindFirst(type)?.Value;

            return new UserContext
            {
                IsLoggedOn = true,
                Name = Claim("name"),
                UserIdentifier = Claim("oid"),
                GivenName = Claim("given_name"),
                FamilyName = Claim("family_name"),
                Province = Claim("state"),
                PostalCode = Claim("postalCode"),
                Country = Claim("country"),
                EmailAddress = Claim("emails"),
                JobTitle = Claim("jobTitle"),
                StreetAddress = Claim("streetAddress"),
                City = Claim("city"),
                AccessToken = ar.AccessToken,
                IdToken = ar.IdToken
            };
        }

        private Task<AuthenticationResult> AcquireTokenInteractiveAsync(string authority)
        {
            return _publicClientApplication.AcquireTokenInteractive(Constants.PublicScopes)
                .WithB2CAuthority(authority)
                .WithParentActivityOrWindow(DependencyService.Get<IParentWindowLocatorService>()?.GetCurrentParentWindow())
                .ExecuteAsync();
        }
    }
}
