using Xamarin.Forms;

namespace QuaraRia.Controls
{
    /// <summary>
    /// Tabbed page with its tabs at the bottom; one tab shows a badge while there are unread notifications.
    /// </summary>
    public class BottomTabbedPage : TabbedPage
    {
        #region Bindable properties

        /// <summary>
        /// Defaults: no badge, a count of 0, and the badge on the third tab (index 2).
        /// </summary>
        public static readonly BindableProperty HasUnreadNotificationsProperty = BindableProperty.Create(nameof(HasUnreadNotifications), typeof(bool), typeof(BottomTabbedPage), false);
        public static readonly BindableProperty NotificationCountProperty = BindableProperty.Create(nameof(NotificationCount), typeof(int), typeof(BottomTabbedPage), 0);
        /// <summary>
        /// The index counts from 0, and nothing here checks it against the number of tabs.
        /// </summary>
        public static readonly BindableProperty TabIndexForNotificationIconProperty = BindableProperty.Create(nameof(TabIndexForNotificationIcon), typeof(int), typeof(BottomTabbedPage), 2);

        #endregion

        #region Properties

        /// <summary>Whether the badge shows.</summary>
        public bool HasUnreadNotifications
        {
            // HasUnreadNotifications and NotificationCount are independent. Setting one never
            // updates the other, so callers keep them consistent.
            get => (bool)GetValue(HasUnreadNotificationsProperty);
            set => SetValue(HasUnreadNotificationsProperty, value);
        }

        /// <summary>The number of unread notifications.</summary>
        public int NotificationCount
        {
            get => (int)GetValue(NotificationCountProperty);
            set => SetValue(NotificationCountProperty, value);
        }

        /// <summary>The tab that carries the badge (the settings tab, where the notifications are).</summary>
        public int TabIndexForNotificationIcon
        {
            get => (int)GetValue(TabIndexForNotificationIconProperty);
            set => SetValue(TabIndexForNotificationIconProperty, value);
        }

        #endregion
    }
}
