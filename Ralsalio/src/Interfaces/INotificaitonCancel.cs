/*
 * Contract whose one member cancels all notifications at once.
 */
namespace Ralsalio.Interfaces
{
    public interface INotificaitonCancel
    {
        void CancelAllNotifications();
    }
}
