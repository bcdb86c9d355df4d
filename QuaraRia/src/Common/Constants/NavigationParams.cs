/*
 * Names the parameters that pages pass to each other when navigating; sender and receiver must use
 * the same string.
 */
namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Names of navigation parameters.
    /// </summary>
    public static class NavigationParams
    {
        public const string AddApplianceDialogResult = "addApplianceDialogResult";
        public const string Appliance = "appliance";
        public const string CardsList = "cardsList";
        public const string CommonDialogConfig = "commonDialogConfig";
        public const string FromAddAppliance = "fromAddAppliance";
        public const string FromZoneSuccess = "fromZoneSuccess";
        public const string LoadFromCache = "loadFromCache";
        public const string SiteId = "siteId";
    }
}
