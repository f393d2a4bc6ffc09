/*
 * Raises a local notification given message body, sender id and sender name.
 */
namespace Ralsalio.Interfaces
{
    public interface INotifications
    {
        void SendLocalNotification(string messageBody, string senderId, string fromUserName);
    }
}
