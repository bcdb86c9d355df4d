// Stand-in for Mono.Android's Android.Content (Context, Intent, IntentFilter, BroadcastReceiver),
// Android.Content.PM (manifest enums, permission results) and Android.Content.Res (resources, configuration).
// Context hands its work to the device simulator, AndroidSim.Phone.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using AndroidSim;

namespace Android.Content
{
    /// <summary>
    /// What an Application, Activity or Service can ask of the system.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Resources Resources
        {
            get { return Resources.System; }
        }

        /// <summary>
        /// The app's package name (the manifest's package).
        /// </summary>
        public string PackageName
        {
            get { return Phone.PackageName; }
        }

        public PackageManager PackageManager
        {
            get { return Phone.PackageManager; }
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            return Phone.GetSystemService(name);
        }

        public void StartActivity(Intent intent)
        {
            Phone.StartActivity(intent);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.RegisterReceiver(this, receiver, filter);
            return null;
        }

        public Permission CheckSelfPermission(string permission)
        {
            return Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    /// <summary>
    /// A message to start an activity (explicit: by type; implicit: by action and data) or to broadcast (by action), with extras.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        /// <summary>
        /// The activity type an explicit intent names.
        /// </summary>
        internal Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        internal Intent Put(string name, object value)
        {
            if (Extras == null)
            {
                Extras = new Bundle();
            }
            Extras.Values[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras != null && Extras.Values.TryGetValue(name, out var value) ? value as string : null;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return Extras != null && Extras.Values.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    /// <summary>
    /// Receives the broadcasts of the filter it was registered with, on the main thread.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        private Resources()
        {
        }

        /// <summary>
        /// The resources of the system and of the app (one screen, one configuration).
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public float FontScale { get; internal set; } = 1f;
    }
}
