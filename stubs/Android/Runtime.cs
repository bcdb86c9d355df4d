// Stand-in for Mono.Android's small namespaces: Android.Runtime (JNI glue and the unhandled-exception hook),
// Android.Resource, Android.Manifest, Android.OS (Bundle, Build), Android.Util (Log, units, metrics) and
// Android.Provider.Settings.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    /// <summary>
    /// Marks a parameter bound from a Java int constant; no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Raised when an exception escapes from .NET code that Android called (a crash of the app).
    /// </summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception exception)
        {
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
        }
    }

    /// <summary>
    /// Updates library resource ids in the app's Resource class; no library here has resources.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    /// <summary>
    /// The platform's own resource ids (android.R); none is used.
    /// </summary>
    public sealed class Resource
    {
    }

    public sealed class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// A key/value bag (Intent extras, saved state).
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The simulated phone runs Android 13.
            /// </summary>
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.Tiramisu; }
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Logcat: written to standard error, as adb logcat would show it.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }

    public enum ComplexUnitType
    {
        Dip = 1
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; internal set; } = 1f;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}
