// Stand-in for Xamarin.Essentials' Android platform hooks (Platform.Init, Platform.OnRequestPermissionsResult), which
// the Android head calls from its activity.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Gives Essentials the activity its Android APIs start from. The APIs of this stand-in report to the
        /// program's output and read the world settings instead, so none needs the activity.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>
        /// Completes the Essentials permission request the answer belongs to. The app requests no permission
        /// through Essentials, so no request is ever waiting for an answer.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
