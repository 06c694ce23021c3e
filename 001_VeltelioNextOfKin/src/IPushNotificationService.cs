/*
 * Contract for registering and unregistering the device for push notifications.
 */
namespace Veltelio.NextOfKin
{
    public interface IPushNotificationService
    {
        void RegisterForPushNotifications();

        void UnregisterFromPushNotifications();
    }
}
