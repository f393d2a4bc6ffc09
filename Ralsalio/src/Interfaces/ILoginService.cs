/*
 * Login yields a UserContext; logout, account removal and password reset are asynchronous.
 */
using Ralsalio.Authentication;
using System.Threading.Tasks;

namespace Ralsalio.Interfaces
{
    public interface ILoginService
    {
        Task<UserContext> LogIn();
        Task Logout();
        Task<bool> RemoveAccount();
        Task ResetPasswordAsync();
    }
}
