/*
 * Five notification kinds with no explicit values, so Confirmation is 0 through Warning at 4.
 */
namespace Ralsalio.Models
{
    public enum NotificationType
    {
        Confirmation,
        Notification,
        Success,
        Error,
        Warning       
    }
}
