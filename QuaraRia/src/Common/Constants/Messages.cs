using System.Collections.Generic;
using QuaraRia.Model;

namespace QuaraRia.Common.Constants
{
    /// <summary>MessagingCenter message: the number of unread notifications changed.</summary>
    public class UnreadNotificationCountMessage
    {
        /// <summary>
        /// This is the new total of unread notifications, not the change.
        /// </summary>
        public int UnreadNotifications { get; set; }
    }

    /// <summary>MessagingCenter message: show or hide the tab bar.</summary>
    public class ShowHideTabBarMessage
    {
        /// <summary>
        /// True shows the tab bar and false hides it.
        /// </summary>
        public bool ShowHideTabBar { get; set; }
    }

    /// <summary>MessagingCenter message: show or hide the environment overlay.</summary>
    public class ShowHideEnvironmentMessage
    {
        public bool ShowEnvironmentOverlay { get; set; }
    }

    /// <summary>MessagingCenter message: the Wi-Fi networks a scan found.</summary>
    public class WifiNetworksMessage
    {
        /// <summary>
        /// This stays null unless the sender sets it.
        /// </summary>
        public List<WifiInformation> WifiNetworks { get; set; }
    }

    /// <summary>MessagingCenter message: a push notification arrived.</summary>
    public class NotificationReceivedMessage
    {
    }

    /// <summary>MessagingCenter message: the user opened a push notification.</summary>
    public class OpenNotificationMessage
    {
    }

    /// <summary>MessagingCenter message: the push service gave a new handle.</summary>
    public class PushNotificationRegistrationMessage
    {
        /// <summary>
        /// This is null unless the sender sets it.
        /// </summary>
        public string PNSHandel { get; set; }
    }
}
