/*
 * Two notification channels: SMS and email.
 */
namespace Veltelio.NextOfKin
{
    public enum NotificationType
    {
        Sms,
        Email
    }
}
