// Stand-in for the parts of Mono.Android that the head's platform services use: Android.Net.Uri, the package
// manager (Android.Content.PM.PackageManager), the location manager (Android.Locations) and the activity's window
// (Android.Views.Window). The simulated phone has its location on, a camera with a flash, and no other apps.
using System;
using System.Collections.Generic;

namespace Android.Net
{
    /// <summary>
    /// A URI as Android writes it (scheme:scheme-specific-part#fragment).
    /// </summary>
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment));
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// What is installed on the phone: its hardware features, and the apps (none besides this one).
    /// </summary>
    public sealed class PackageManager : Java.Lang.Object
    {
        public const string FeatureCameraFlash = "android.hardware.camera.flash";

        private static readonly HashSet<string> Features = new HashSet<string> { "android.hardware.camera", FeatureCameraFlash };

        internal PackageManager()
        {
        }

        public bool HasSystemFeature(string featureName)
        {
            return Features.Contains(featureName);
        }

        /// <summary>
        /// The intent that opens an installed app; null, as no other app is installed.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            return null;
        }
    }
}

namespace Android.Locations
{
    /// <summary>
    /// The phone's location settings: GPS and network location are on (the world settings give the position).
    /// </summary>
    public sealed class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal LocationManager()
        {
        }

        public bool IsProviderEnabled(string provider)
        {
            return provider == GpsProvider || provider == NetworkProvider;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3
    }

    /// <summary>
    /// An activity's window: its flags (full screen hides the status bar) and how the soft keyboard shows.
    /// </summary>
    public sealed class Window : Java.Lang.Object
    {
        internal WindowManagerFlags Flags { get; private set; }

        internal SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }
    }
}
