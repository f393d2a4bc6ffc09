/*
 * Declares asynchronous sign-in, sign-out and password-reset flows that each yield a UserContext,
 * plus a synchronous mapping from an MSAL AuthenticationResult.
 */
using Ralsalio.Authentication;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Ralsalio.Interfaces.Authentication
{
    public interface IB2CAuthenticationService
    {
        Task<UserContext> ResetPasswordAsync();
        Task<UserContext> SignInAsync();
        Task<UserContext> SignOutAsync();
        UserContext UpdateUserInfo(AuthenticationResult ar);
    }
}
