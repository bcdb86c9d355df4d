/*
 * Supplies the string keys under which the app stores and reads values in its IBlobCache, one
 * constant per cached item. Keys that contain {0} are templates and must go through string.Format
 * with an identifying value, which gives one entry per value. For example, ZonesInSite with 7
 * becomes Zones7. Using a template unformatted would make every caller share one entry.
 */
namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Common static cache keys used to store and retrieve from IBlobCache
    /// </summary>
    public class CacheKeys
    {
        public const string CurrentUser = "CurrentUser";
        public const string Sites = "Sites";
        public const string Schedules = "Schedules";
        public const string ZonesInSite = "Zones{0}";
        public const string TemperatureUnit = "TemperatureUnit";
        public const string AddApplianceRequest = "AddApplianceRequest";
        public const string Timezones = "Timezones";
        public const string PredefinedZones = "PredefinedZones";
        public const string WifiNetworks = "WifiNetworks";
        public const string SiteUsers = "SiteUsers";
        public const string Notifications = "Notifications";
        public const string HasUnreadNotifications = "HasUnreadNotifications";
        public const string UserCountry = "UserCountry";
        /// <summary>
        /// The SHOW_ keys are also per-item templates, except SHOW_ENVIRONMENT_OVERLAY, which has
        /// no placeholder and is a single shared entry.
        /// </summary>
        public const string SHOW_HELP_CARDS_SITE_KEY = "ShowSiteInfoCards{0}";
        public const string SHOW_HELP_CARDS_ZONE_KEY = "ShowZoneInfoCards{0}";
        public const string SHOW_HELP_CARDS_APPLIANCE_KEY = "ShowApplianceInfoCards{0}";
        public const string SHOW_VOICE_ANNOUNCEMENT_KEY = "ShowVoiceAnnouncement{0}";
        public const string SHOW_ENVIRONMENT_OVERLAY = "ShowEnvironmentOverlay";
        public const string AzureRegistrationId = "AzureNotificationToken";
        public const string PnsHandle = "pnsHandle";
        public const string UnreadNotifications = "UnreadNotifications";
        public const string FeatureToggles = "FeatureToggles";
        public const string QuaraRiaNoLongerSupported = "QuaraRiaNoLongerSupported";
        public const string MobileAppUrlCache = "MobileAppUrlCache";
    }
}
