namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// Push notifications of the phone: registration and the unread count on the app icon.
    /// </summary>
    public interface INotificationHelper
    {
        /// <summary>
        /// Takes no arguments, so the platform side supplies whatever registration needs.
        /// </summary>
        void RegisterForPushNotifications();

        void UnregisterForPushNotifications();

        /// <summary>Shows the number of unread notifications on the app icon.</summary>
        void UpdateNotificationCount(int count);
    }
}
