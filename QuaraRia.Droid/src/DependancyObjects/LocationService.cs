/*
 * Reports whether the phone's location setting is on, through the current activity's
 * LocationManager, and opens the system screen where the user turns it on.
 */
using Android.Content;
using Android.Locations;
using Android.Provider;
using MobileControls.Common.DependancyService;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.LocationService))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// The phone's location setting: whether GPS or network location is on, and its settings screen.
    /// </summary>
    public class LocationService : ILocationService
    {
        public bool IsGlobalLocationServiceEnabled()
        {
            var manager = (LocationManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.LocationService);
            // Either provider is enough, so with GPS off but network location on this still
            // answers true.
            return manager.IsProviderEnabled(LocationManager.GpsProvider) || manager.IsProviderEnabled(LocationManager.NetworkProvider);
        }

        public void EnableLocationService()
        {
            // This only shows the settings screen and returns at once, so the new state must be
            // read again afterwards.
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent(Settings.ActionLocationSourceSettings));
        }
    }
}
