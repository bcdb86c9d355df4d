// Stand-in for Mono.Android's Android.App: Activity and Application with the lifecycle the device simulator
// (AndroidSim.Phone) drives, Service, the manifest attributes, notifications (NotificationManager keeps and shows
// what is posted) and PendingIntent (sent when the user taps a notification).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidSim;

namespace Android.App
{
    internal enum LifeState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    /// <summary>
    /// One screen of the app. The base lifecycle methods report to the Application's lifecycle callbacks, as
    /// Android's do; the phone calls them through MoveTo.
    /// </summary>
    public class Activity : Context
    {
        internal LifeState State { get; private set; }

        public Intent Intent { get; internal set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        #region Lifecycle

        /// <summary>
        /// Nothing checks that an override calls this base method, whereas Android throws
        /// SuperNotCalledException when one does not.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Phone.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            Phone.Application?.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            Phone.Application?.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Phone.Application?.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            Phone.Application?.Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            Phone.Application?.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// The back key: finishes this activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        #endregion

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.RequestPermissions(this, permissions, requestCode);
        }

        public virtual void Finish()
        {
            Phone.Finish(this);
        }

        #region Driven by the phone

        /// <summary>
        /// Moves the activity to a lifecycle state by calling that state's callback (OnRestart first when a
        /// stopped activity starts again).
        /// </summary>
        internal void MoveTo(LifeState state)
        {
            switch (state)
            {
                case LifeState.Created:
                    // Always passes a null bundle, so an activity never gets saved state back,
                    // unlike Android, which hands it the state saved before it was recreated.
                    OnCreate(null);
                    break;
                case LifeState.Started:
                    if (State == LifeState.Stopped)
                    {
                        OnRestart();
                    }
                    OnStart();
                    break;
                case LifeState.Resumed:
                    OnResume();
                    break;
                case LifeState.Paused:
                    OnPause();
                    break;
                case LifeState.Stopped:
                    OnStop();
                    break;
                case LifeState.Destroyed:
                    OnDestroy();
                    break;
            }
            State = state;
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        #endregion
    }

    /// <summary>
    /// The app's process-wide object, created first when the process starts.
    /// </summary>
    public class Application : Context
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            _callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            _callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _callbacks.ToArray())
            {
                call(callback);
            }
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    /// <summary>
    /// A component without a screen (the push-message service).
    /// </summary>
    public class Service : Context
    {
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    #region Manifest attributes (the manifest itself is AndroidManifest.xml)

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    #endregion

    #region Notifications

    public enum NotificationImportance
    {
        Default = 3
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are ignored and only the id is kept, whereas Android stores both
        /// on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        internal string Id { get; }

        public string Description { get; set; }
    }

    /// <summary>
    /// A notification as NotificationCompat.Builder builds it.
    /// </summary>
    public sealed class Notification : Java.Lang.Object
    {
        internal string ChannelId;
        internal string Title;
        internal string Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }

    /// <summary>
    /// The notification shade: keeps the channels and the posted notifications, and shows each one posted.
    /// </summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        private readonly HashSet<string> _channels = new HashSet<string>();
        private readonly List<KeyValuePair<int, Notification>> _posted = new List<KeyValuePair<int, Notification>>();

        internal NotificationManager()
        {
        }

        public static NotificationManager FromContext(Context context)
        {
            return (NotificationManager)context.GetSystemService(Context.NotificationService);
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            _channels.Add(channel.Id);
        }

        /// <summary>
        /// Posts (or replaces, for the same id) a notification; from Android 8 one without a known channel is dropped.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_posted)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !_channels.Contains(notification.ChannelId))
                {
                    Android.Util.Log.Debug("NotificationService", "No Channel found for channel \"" + notification.ChannelId + "\"");
                    return;
                }
                _posted.RemoveAll(p => p.Key == id);
                _posted.Add(new KeyValuePair<int, Notification>(id, notification));
            }
            Phone.Show("notification", notification.Title + ": " + notification.Text);
        }

        /// <summary>
        /// The user taps the newest notification: it is removed if auto-cancel, and its content intent is sent.
        /// </summary>
        internal bool TapNewest()
        {
            Notification notification;
            lock (_posted)
            {
                if (_posted.Count == 0)
                {
                    return false;
                }
                var newest = _posted[_posted.Count - 1];
                notification = newest.Value;
                if (notification.AutoCancel)
                {
                    _posted.Remove(newest);
                }
            }
            notification.ContentIntent?.Send();
            return true;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000
    }

    /// <summary>
    /// An intent the system sends later on the app's behalf.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Intent _intent;

        private PendingIntent(Intent intent)
        {
            _intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The requestCode and flags are ignored, so each call gives a new pending intent
            // around the intent as passed; on Android they decide whether an existing pending
            // intent is reused or has its extras updated.
            return new PendingIntent(intent);
        }

        internal void Send()
        {
            Phone.StartActivity(_intent);
        }
    }

    #endregion
}
