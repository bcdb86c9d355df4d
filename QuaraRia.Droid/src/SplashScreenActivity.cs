/*
 * Launcher activity shown with the splash theme. NoHistory keeps it off the back stack, so once it
 * starts MainActivity, pressing back does not return here.
 */
using Android.App;

using Xamarin.Forms.Platform.Android;

namespace QuaraRia.Droid
{
    [Activity(Icon = "@drawable/ic_launcher", Theme = "@style/Theme.Splash",
        NoHistory = true, MainLauncher = true,
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation |
        global::Android.Content.PM.ConfigChanges.ScreenSize,
        ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ResizeableActivity = false)]
    public class SplashScreenActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
			// These values equal Resource.Layout.Tabbar and Resource.Layout.Toolbar, and they must
			// be set before base.OnCreate, which reads them.
			TabLayoutResource = 2131427467;
			ToolbarResource = 2131427483;
			base.OnCreate(savedInstanceState);
			StartActivity(typeof(MainActivity));
        }
    }
}
