using QuaraRia.Common.DependancyService;
using QuaraRia.Common.Constants;
using QuaraRia.Controls;
using QuaraRia.Interfaces;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.Views
{
    public partial class MainPage : BottomTabbedPage, INavigationAware, INavigatedAware, IInitialize
    {
        IAPIService _apiService;

        bool _isSubscribedToMessages = false;
        public MainPage(IAPIService apiService)
        {
            _apiService = apiService;

            // Initialize component
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Set flag to app for Logined
            (Application.Current as App).IsLoggedIn = true;
        }

        ~MainPage()
        {
            MessagingCenter.Unsubscribe<ShowHideTabBarMessage>(this, "ShowHideTabBarMessage");
        }

        public void Initialize(INavigationParameters parameters)
        {
            // This subscription is made once in Initialize and stays active across appearing and
            // disappearing.
            MessagingCenter.Subscribe<ShowHideTabBarMessage>(this, "ShowHideTabBarMessage", ShowHideTabBar);
        }

        #region -- INavigation implementation --        

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        #endregion

        protected override void OnAppearing()
        {
            // The badge is seeded from the stored count before subscribing, so counts sent while
            // the page was hidden still show. A missing key reads as 0.
            UpdateNotificationBadgeVisibility(new UnreadNotificationCountMessage { UnreadNotifications = Preferences.Get("UnreadNotifications", 0) });
            SubscribeToNotificationMessages();

            // Ensure the status bar is visible when landing to the dashboard
            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Badge updates stop while the page is off screen, and the cleared flag lets the next
            // OnAppearing subscribe again.
            UnsubscribeFromNotificationMessages();

            base.OnDisappearing();
        }

        private void SubscribeToNotificationMessages()
        {
            try
            {
                // OnAppearing can run many times per page instance, and each MessagingCenter
                // subscription would call the handler again, so the flag keeps at most one badge
                // subscription active.
                if (!_isSubscribedToMessages)
                {
                    MessagingCenter.Subscribe<UnreadNotificationCountMessage>(this, "UnreadNotificationCountMessage", UpdateNotificationBadgeVisibility);
                    _isSubscribedToMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void UnsubscribeFromNotificationMessages()
        {
            try
            {
                if (_isSubscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<UnreadNotificationCountMessage>(this, "UnreadNotificationCountMessage");
                    _isSubscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void UpdateNotificationBadgeVisibility(UnreadNotificationCountMessage sender)
        {
            try
            {
                // Count messages may arrive off the UI thread, so the badge properties are set on
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Zero or negative counts hide the badge.
                    HasUnreadNotifications = sender.UnreadNotifications > 0;
                    NotificationCount = sender.UnreadNotifications;
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void ShowHideTabBar(ShowHideTabBarMessage sender)
        {
            try
            {
                this.IsVisible = sender.ShowHideTabBar;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
