using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using QuaraRia.Common.DependancyService;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.DeviceInformation))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// What the app asks about the phone: its Android version, time zone, camera flash, and whether it is rooted.
    /// </summary>
    public class DeviceInformation : IOSVersionHelper, ITimezone, IDeviceConfiguration, IDeviceSecurity
    {
        /// <summary>
        /// Where a rooted phone carries an su binary or a superuser app.
        /// </summary>
        private static readonly string[] RootPaths =
        {
            "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su", "/system/sd/xbin/su", "/su/bin/su"
        };

        public bool IsGreaterThanAndroid6()
        {
            // True from Android 7.0 (API 24) on. Android 6.0 itself (API 23) gives false.
            return Build.VERSION.SdkInt > BuildVersionCodes.M;
        }

        /// <summary>
        /// The phone's time zone as an IANA id.
        /// </summary>
        public string GetTimeZone()
        {
            // For example "Europe/Berlin".
            return Java.Util.TimeZone.Default.ID;
        }

        public bool HasTorch()
        {
            // Asks whether the hardware declares a camera flash.
            return CrossCurrentActivity.Current.Activity.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash);
        }

        public bool HasDeviceBeenCompromised()
        {
            // The check looks only for the presence of files. If any one path exists, the phone
            // counts as compromised; if none exists, the answer is false.
            return RootPaths.Any(File.Exists);
        }
    }
}
