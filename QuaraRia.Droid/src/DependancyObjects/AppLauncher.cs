using System.Threading.Tasks;
using Android.Content;
using Android.Provider;
using Plugin.CurrentActivity;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.AppLauncher))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// Leaves the app for another screen of the phone: the Play Store (this app's page, the CapaConnect app), a voice
    /// assistant's app (Amazon Alexa, Google Home; its store page when it is not installed), or this app's settings.
    /// </summary>
    public class AppLauncher : IOpenAppStoreHelper, IOpenAppHelper, IAppSettings
    {
        public Task Launch()
        {
            return OpenStore("details?id=" + CrossCurrentActivity.Current.Activity.PackageName);
        }

        public Task OpenCapaConnect()
        {
            return OpenStore("search?q=CapaConnect");
        }

        public Task Launch(ELinkAccountType linkAccountType)
        {
            // Any value other than Alexa opens the Google Home app.
            var package = linkAccountType == ELinkAccountType.Alexa ? "com.amazon.dee.app" : "com.google.android.apps.chromecast.app";
            var intent = CrossCurrentActivity.Current.Activity.PackageManager.GetLaunchIntentForPackage(package);
            // GetLaunchIntentForPackage returns null when the package is not installed or has no
            // launcher activity. The store page is shown instead.
            if (intent == null)
            {
                return OpenStore("details?id=" + package);
            }
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
            return Task.CompletedTask;
        }

        public void OpenAppSettings()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // The package: URI tells Settings which app's details screen to show.
            activity.StartActivity(new Intent(Settings.ActionApplicationDetailsSettings, Android.Net.Uri.FromParts("package", activity.PackageName, null)));
        }

        private static Task OpenStore(string query)
        {
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://" + query)));
            return Task.CompletedTask;
        }
    }
}
