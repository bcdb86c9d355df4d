/*
 * Holds the relative REST paths that the app's HTTP calls are built from, one public const string
 * per server action. The paths are grouped by the controller segment after /api/: DirectSite,
 * DirectZones, DirectAppliance, DirectSchedule, Identity, Notification, Hubs and FeatureToggles.
 * Each path starts with a slash and carries no host, so callers must join it to a base address.
 * Only one entry holds a {0} placeholder and has to go through string.Format first. Because the
 * members are const, their values are copied into each compiled caller, so a changed path takes
 * effect only after those callers are rebuilt.
 */
namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Reference of api versions and end points
    /// </summary>
    public class ApiReference
    {
        /// <summary>
        /// Constant names and the final path segment do not always agree, so to match a call to a
        /// server action, search by the path string rather than the name; the entries below that
        /// differ are noted.
        /// </summary>
        public const string ApiGetUserSites = "/api/DirectSite/GetUserSites";
        public const string ApiGetConnectionStateOfSiteAppliances = "/api/DirectSite/GetConnectionStateOfSiteAppliances";
        public const string ApiGetAllSchedulesForSites = "/api/DirectSite/GetAllSchedulesForSites";
        /// <summary>
        /// Named CreateSite, but it posts to the CreateNewSite action.
        /// </summary>
        public const string ApiCreateSite = "/api/DirectSite/CreateNewSite";
        /// <summary>
        /// The query string's {0} must be filled with the SiteId value through string.Format; a
        /// value of 42 gives /api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId=42.
        /// </summary>
        public const string ApiGetZonesAndAppliancesForSiteId = "/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId={0}";
        public const string ApiUsersRegisterNewUser = "/api/Identity/RegisterNewUserReturnHubsAndSites";
        public const string ApiFetchTimezoneDetails = "/api/Hubs/FetchTimezoneDetails";
        public const string ApiFetchPredefinedZones = "/api/DirectSite/FetchPredefinedZones";
        public const string ApiRunVoiceReadinessTest = "/api/DirectSite/RunVoiceReadinessTest";
        public const string ApiGetAppUrls = "/api/Identity/GetAppUrls";
        public const string ApiApplyChangesAndRerunVoiceTest = "/api/DirectSite/ApplyChangesAndRerunVoiceTest";
        /// <summary>
        /// Named GetUser, but it targets the GetUserContext action on the Identity segment.
        /// </summary>
        public const string ApiUsersGetUser = "/api/Identity/GetUserContext";
        public const string ApiUpdateSite = "/api/DirectSite/UpdateSite";
        public const string ApiTranferOwnership = "/api/DirectSite/TransferOwnership";
        public const string ApiDeleteSite = "/api/DirectSite/DeleteSite";
        public const string ApiGetNotifications = "/api/Notification/GetNotifications";
        public const string ApiGetUnreadNotificationCount = "/api/Notification/GetUnreadInAppNotificationCount";
        public const string ApiMarkNotificationAsRead = "/api/Notification/MarkNotificationAsRead";
        public const string ApiDeleteSingleNotification = "/api/Notification/DeleteInAppNotification";
        public const string ApiDeleteNotifications = "/api/Notification/DeleteInAppNotifications";
        /// <summary>
        /// Named DeleteAllNotifications, but it targets ClearInAppNotifications, while the single
        /// and batch deletes above use DeleteInAppNotification and DeleteInAppNotifications.
        /// </summary>
        public const string ApiDeleteAllNotifications = "/api/Notification/ClearInAppNotifications";
        public const string ApiAcceptOrRejectSiteInvitation = "/api/DirectSite/AcceptRejectInvitationToSite";
        public const string ApiUnregisterFromNotificationsByRegistrationId = "/api/Notification/UnregisterFromNotificationsByRegistrationId";
        public const string ApiRegisterForNotificationsAndGetRegistrationId = "/api/Notification/RegisterForNotificationsAndGetRegistrationId";
        public const string ApiInviteUserToSite = "/api/DirectSite/InviteUserToSite";
        public const string ApiRemoveUserFromSite = "/api/DirectSite/RemoveUserFromSite";
        public const string ApiGetAllUsersForSites = "/api/DirectSite/GetAllUsersForSites";
        public const string ApiCreateZone = "/api/DirectZones/CreateNewZone";
        public const string ApiGetZone = "/api/DirectZones/GetZone";
        /// <summary>
        /// Zone deletion is addressed under the DirectSite segment, unlike the other zone calls,
        /// which use DirectZones.
        /// </summary>
        public const string ApiDeleteZone = "/api/DirectSite/DeleteZone";
        public const string ApiUpdateZone = "/api/DirectZones/UpdateZone";
        public const string ApiVerifyApplianceIdAndCode = "/api/DirectAppliance/VerifyApplianceIdAndCode";
        public const string ApiAddAppliance = "/api/DirectAppliance/AddAppliance";
        /// <summary>
        /// The site and zone override constants map to the UpdateSiteMode and UpdateZoneMode
        /// actions respectively.
        /// </summary>
        public const string ApiApplySiteOverride = "/api/DirectSite/UpdateSiteMode";
        public const string ApiApplyZoneOverride = "/api/DirectZones/UpdateZoneMode";
        public const string ApiUpdateZoneEcoTemperature = "/api/DirectZones/UpdateZoneEcoTemperature";
        public const string ApiUpdateZoneComfortTemperature = "/api/DirectZones/UpdateZoneComfortTemperature";
        public const string ApiUpdateZoneLock = "/api/DirectZones/UpdateZoneLock";
        public const string ApiCreateSchedule = "/api/DirectSchedule/CreateSchedule";
        public const string ApiDeleteSchedule = "/api/DirectSchedule/DeleteSchedule";
        public const string ApiUpdateSchedulePeriods = "/api/DirectSchedule/UpdateSchedulePeriods";
        public const string ApiUpdateScheduleForZones = "/api/DirectZones/UpdateScheduleForZones";
        public const string ApiUpdateZoneForAppliances = "/api/DirectZones/UpdateZoneForAppliances";
        public const string ApiOverwriteSchedules = "/api/DirectSchedule/OverwriteSchedules";
        public const string ApiUpdateAppliance = "/api/DirectAppliance/UpdateAppliance";
        public const string ApiDeleteAppliance = "/api/DirectAppliance/DeleteAppliance";
        public const string ApiDeleteUser = "/api/Identity/DeleteUser";
        public const string ApiAcceptTermsAndConditions = "/api/Identity/AcceptTermsAndConditions";
        public const string ApiAddOrUpdateMobileAppUserRecord = "/api/Identity/AddOrUpdateMobileAppUserRecord";
        public const string ApiEditProfile = "/api/Identity/EditProfile";
        public const string ApiGetMinimumAppVersionByMobileAppName = "/api/Identity/GetMinimumAppVersionByMobileAppName";
        public const string ApiUpdatePhoneNumber = "/api/Identity/UpdatePhoneNumber";
        public const string ApiUpdateUserPreferences = "/api/Identity/UpdateUserPreferences";
        public const string ApiGetFeatureToggles = "/api/FeatureToggles/GetFeatureToggles";
    }
}
