using Android.Gms.Extensions;
using Firebase.Messaging;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.NotificationHelper))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// Push notifications through Firebase Cloud Messaging.
    /// </summary>
    public class NotificationHelper : INotificationHelper
    {
        /// <summary>
        /// Hands the app's FCM token to the app, as MyFirebaseMessagingService does when Firebase issues one.
        /// </summary>
        public async void RegisterForPushNotifications()
        {
            // Because this is async void, the caller can neither await it nor catch a failure from
            // GetToken.
            var token = (await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>()).ToString();
            // The same message and name as MyFirebaseMessagingService uses, so subscribers get one
            // shape from either source.
            MessagingCenter.Send(new PushNotificationRegistrationMessage { PNSHandel = token }, "PNSHandelRecieved", token);
        }

        public void UnregisterForPushNotifications()
        {
            // FCM stops delivering to this install. A later GetToken issues a new token.
            FirebaseMessaging.Instance.DeleteToken();
        }

        /// <summary>
        /// Android launchers badge the app's icon from its notifications themselves; there is no number to set.
        /// </summary>
        public void UpdateNotificationCount(int count)
        {
        }
    }
}
