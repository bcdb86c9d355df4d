/*
 * String keys naming pages and dialogs for navigation; each constant's value is spelled exactly as
 * its own name.
 */
namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Names of the pages navigated to.
    /// </summary>
    public static class ViewUris
    {
        public const string AddApplianceSuccess = "AddApplianceSuccess";
        public const string AddZone = "AddZone";
        public const string CommonDialog = "CommonDialog";
        public const string DialogAddAppliance = "DialogAddAppliance";
        public const string InfoCardPage = "InfoCardPage";
    }
}
