/*
 * Offers async and sync variants of register and unregister, plus a synchronous registration
 * status check.
 */
using System.Threading.Tasks;

namespace Ralsalio.Interfaces
{
    public interface IRegisterForNotifications
    {
        Task<bool> RegisterForNotificationsAsync();
        bool RegisterForNotifications();
        Task<bool> UnregisterForNotificationsAsync();
        bool UnregisterForNotifications();
        bool IsRegisteredForNotification();
    }
}
