/*
 * Hosts the Xamarin.Forms app on Android and carries Firebase push messages into it. MainActivity
 * sets up the platform libraries, sends permission and activity results on to them, logs unhandled
 * exceptions and loads App. MainApplication keeps CrossCurrentActivity pointed at the latest
 * created, started or resumed activity. MyFirebaseMessagingService publishes new tokens through
 * MessagingCenter and turns data messages into notifications that reopen MainActivity. The
 * notification channel is created only in MainActivity.OnCreate, and the service posts to that
 * same CHANNEL_ID.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Firebase.Messaging;
using Microsoft.Identity.Client;
using Plugin.BLE;
using Prism;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;
using Acr.UserDialogs;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Transformations;
using FFImageLoading.Config;
using FFImageLoading;
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;
using Logger = MobileControls.Common.Utils.Logger;

namespace QuaraRia.Droid
{
    /// <summary>
    /// Its static constructor names the two Akavache SQLite cache types through typeof and then
    /// throws the strings away, so those types stay referenced in compiled code.
    /// </summary>
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            string sqlitePersistentBlobCache = typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName;
            string sqliteEncryptedBlobCache = typeof(Akavache.Sqlite3.SQLiteEncryptedBlobCache).FullName;
        }
    }

    /// <summary>
    /// An empty marker attribute. The Xamarin linker recognises an attribute by the name
    /// PreserveAttribute, whatever namespace it is declared in.
    /// </summary>
    public class PreserveAttribute : System.Attribute
    {
    }

    /// <summary>
    /// With SingleTop, a launch intent aimed at an instance already on top goes to OnNewIntent and
    /// no second instance is made. The screen-size and orientation changes are listed, so they do
    /// not recreate the activity.
    /// </summary>
    [Activity(Label = "QuaraRia", Theme = "@style/MainTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = false)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The service posts to this id, so it must match the id the channel is created with in
        /// CreateNotificationChannel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        /// <summary>
        /// Used as the PendingIntent request code, not as the id passed to Notify.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;
        public const string TAG = "MainActivity";
        /// <summary>
        /// Null until OnCreate runs. Each newly created activity then replaces it.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        /// <summary>
        /// The popup plugin sees the back press first and calls the callback only when no popup
        /// takes it. Any exception is discarded, so a back press cannot throw out of here.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                Rg.Plugins.Popup.Popup.SendBackPressed(() =>
                {
                    base.OnBackPressed();
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// The same result goes to the Essentials, MobileControls and Bluetooth handlers in this
        /// order, then to base. Each handler picks out the request codes it cares about.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            MobileControls.Android.MobileControls.OnRequestPermissionsResult(requestCode, grantResults);
            DependancyObjects.BluetoothExtension.OnRequestPermissionsResult(requestCode, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        internal static void LogUnhandledException(System.Exception exception)
        {
            // A failure while logging is swallowed, because this runs inside crash handlers, where
            // a new throw would hide the original exception.
            try
            {
                Logger.LogException(exception, nameof(LogUnhandledException), typeof(MainActivity).ToString(), "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// On API 33 and above the notification permission is requested on every start until it is
        /// granted. The request uses code 0, and its result comes back through
        /// OnRequestPermissionsResult.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            const string permission = Android.Manifest.Permission.PostNotifications;

            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Tiramisu)
            {
                // We are Android 12L (API Level 32) or below
                return;
            }

            // String array of required permissions
            String[] requiredPermissions = new String[]{ permission };

            if (CheckSelfPermission(permission) != Permission.Granted)
            {
                // Make permission request
                RequestPermissions(requiredPermissions, 0);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The tab and toolbar layouts must be set before base.OnCreate, which reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Instance is set before the handlers and App exist, so code reached from them sees
            // this activity.
            Instance = this;

            // To catch the Runtime Unhandled Exceptions.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            // To catch the Task Unhandled Exceptions
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // To catch the Xamarin UnhandledException
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // The popup plugin is set up before Forms.Init, and both are ready before
            // LoadApplication builds App.
            Rg.Plugins.Popup.Popup.Init(this);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);



            InitalizeExternalComponents();

            // to handle firebase notification when app is closed or in background (App.OnStart opens the notifications
            // and reads their unread count; nothing listens for "NotificationRecieved" before App exists)
            if (Intent.Extras != null)
            {
                App.OpenNotificationPage = true;
            }

            LoadApplication(new App(new AndroidPlatformInitializer()));

            // Notification channel is required for Android Oreo and above
            try
            {
                // If creating the channel fails, the error is logged and startup continues.
                CreateNotificationChannel();
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(OnCreate), typeof(MainActivity).ToString(), "");
            }

            // base.OnCreate has already fired MainApplication's OnActivityCreated, so this is
            // normally this activity.
            App.ParentActivityOrWindow = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

            MobileControls.Android.MobileControls.Init(this);

        }

        /// <summary>
        /// Reached when a notification is tapped while this instance is on top. base is not called
        /// and Intent is not replaced, so the new intent's extras are never read. The flag plus the
        /// message let the running App react.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            App.OpenNotificationPage = true;
            MessagingCenter.Send(new OpenNotificationMessage(), "OpenNotificationMessage");
        }

        protected override void OnResume()
        {
            // Lifecycle exceptions from base are logged rather than rethrown.
            try
            {
                base.OnResume();
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(OnResume), typeof(MainActivity).ToString(), "");
            }
        }

        protected override void OnPause()
        {
            try
            {
                base.OnPause();
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(OnPause), typeof(MainActivity).ToString(), "");
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Called after base, so MSAL gets the result of the browser or broker sign-in it
            // started.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // The wrapper's message names the source of the exception in the log. The original
            // exception is kept as the inner exception.
            var exception = new System.Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            LogUnhandledException(exception);
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // If ExceptionObject is not a System.Exception, the "as" cast gives null, and only the
            // wrapper message is logged.
            var exception = new System.Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as System.Exception);
            LogUnhandledException(exception);
        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // e.Handled is left as it is, so the runtime's own handling still goes ahead after
            // logging.
            var exception = new System.Exception("CRASH RECORDING__AndroidEnvironment_UnhandledExceptionRaiser", e.Exception);
            LogUnhandledException(exception);
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Because this runs on every OnCreate, it may be called for a channel that already
            // exists. Android then keeps that channel's importance and updates only its name and
            // description.
            var channel = new NotificationChannel(CHANNEL_ID,
                    "Notifications",
                    NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        private void InitalizeExternalComponents()
        {
            // ZXing
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            UserDialogs.Init(this);
            CachedImageRenderer.Init(true);
            // The typeof assignments keep these FFImageLoading types referenced, and the local is
            // then ignored.
            var ignore = typeof(CachedImageView);
            ignore = typeof(TransformationBase);

            // Every verbose logging category of FFImageLoading is turned on.
            var config = new FFImageLoading.Config.Configuration
            {
                VerboseLogging = true,
                VerbosePerformanceLogging = true,
                VerboseMemoryCacheLogging = true,
                VerboseLoadingCancelledLogging = true
            };

            ImageService.Instance.Initialize(config);
        }
    }

    /// <summary>
    /// Registers nothing: the head's platform services reach the app through DependencyService (the
    /// [assembly: Dependency] attributes in DependancyObjects), where the app asks for them.
    /// </summary>
    public class AndroidPlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
        }
    }

    [Application(Icon = "@drawable/ic_launcher")]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Android calls this handle constructor when it creates the managed application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // The created, started and resumed callbacks all set the current activity, so it
            // follows whichever activity moved forward last.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registering here, at process start, means the callbacks already run when
            // MainActivity is first created.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }
    }

    /// <summary>
    /// Not exported. The MESSAGING_EVENT filter is how Firebase delivers tokens and messages to
    /// this service.
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnNewToken(string p0)
        {
            try
            {
                base.OnNewToken(p0);
                Android.Util.Log.Debug(TAG, "New registration token received");
                // Any exception from base or from forwarding the token is logged, not rethrown.
                SendRegistrationToServer(p0);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(OnNewToken), typeof(MyFirebaseMessagingService).ToString(), "");
            }
        }

        public override void OnMessageReceived(RemoteMessage p0)
        {
            Android.Util.Log.Debug(TAG, "From: " + p0.From);
            try
            {
                // The notification is built from the four data keys. If any lookup or the
                // notification code throws, the exception is logged and no notification is shown.
                string title = p0.Data["title"];
                string body = p0.Data["body"];
                string type = p0.Data["type"];
                string subtype = p0.Data["subtype"];
                SendNotification(title, body, type, subtype);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(OnMessageReceived), typeof(MyFirebaseMessagingService).ToString(), "");
            }
        }

        void SendRegistrationToServer(string token)
        {

            try
            {
                // The token is sent as the message argument. Subscribers must use this message
                // name and the same sender and argument types, PushNotificationRegistrationMessage
                // and string.
                MessagingCenter.Send(new PushNotificationRegistrationMessage() { PNSHandel = token }, "PNSHandelRecieved", token);
                Android.Util.Log.Debug(TAG, "Successful registration of ID");
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(SendRegistrationToServer), typeof(MyFirebaseMessagingService).ToString(), "");
            }
        }

        void SendNotification(string title, string body, string type, string subtype)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // With ClearTop and the activity's SingleTop mode, an existing MainActivity on top
            // gets OnNewIntent instead of a new instance.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("type", type);
            intent.PutExtra("subtype", subtype);


            PendingIntent pendingIntent;
            // On API 31 and above the PendingIntent must declare whether it can be changed, so
            // Immutable is added there.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // The request code is the same every time and the intent does not change, so
                // UpdateCurrent puts the newest type and subtype into the one existing
                // PendingIntent.
                pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.UpdateCurrent);
            }

            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.icon)
                    .SetContentTitle(title)
                    .SetColor((int)Android.Graphics.Color.Red)
                    .SetContentText(body)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);
            // The notification id is always 0, so each new notification replaces the one shown
            // before.
            notificationManager.Notify(0, notificationBuilder.Build());

            // Sent after the notification is posted, so that a running App can react to the new
            // message.
            MessagingCenter.Send(new NotificationReceivedMessage(), "NotificationRecieved");
        }
    }
}
