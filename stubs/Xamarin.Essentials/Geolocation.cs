// Stand-in for Xamarin.Essentials.Geolocation and PermissionStatus (package not served here): the phone's
// position is the Location of stubs/world.json (World.WorldSettings.Current).
using System;
using System.Threading.Tasks;
using World;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Answer to a permission request.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    /// <summary>
    /// How precise a position must be.
    /// </summary>
    public enum GeolocationAccuracy
    {
        Best
    }

    /// <summary>
    /// A request for the position (the world's position is exact and immediate, so both are met).
    /// </summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    /// <summary>
    /// A position on earth.
    /// </summary>
    public class Location
    {
        internal Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// The phone's position.
    /// </summary>
    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var location = WorldSettings.Current.Location;
            return Task.FromResult(new Location(location.Latitude, location.Longitude));
        }
    }
}
