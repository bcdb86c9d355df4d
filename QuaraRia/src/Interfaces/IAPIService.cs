/*
 * Declares the app's cloud calls as awaitable tasks. They cover account sync, sites and their
 * users, appliances, zones, schedules, overrides, notifications, voice readiness and feature
 * toggles. Most reads return model lists, while many writes return a bare Task with no result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using QuaraRia.Model;

namespace QuaraRia.Interfaces
{
    /// <summary>
    /// The cloud API calls of the app (implemented by <c>QuaraRia.Services.APIService</c>).
    /// </summary>
    public interface IAPIService
    {
        /// <summary>
        /// Takes an MSAL AuthenticationResult, so it can only be called once a token has been
        /// acquired.
        /// </summary>
        Task<LogonResult> SyncUserDetails(AuthenticationResult ar);
        Task<List<DirectSite>> GetSites();
        /// <summary>
        /// Shares its result type with AddAppliance. The id and code can be checked against a site
        /// before the appliance is added.
        /// </summary>
        Task<VerifyOrAddDirectApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, Guid siteId);
        Task<VerifyOrAddDirectApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest);
        Task<List<DirectZone>> GetZonesForSite(Guid siteId);
        Task<List<Timezone>> GetTimezones();
        Task<List<PredefinedZone>> GetPredefinedZones();
        Task<bool> RemoveUserFromSite(DirectSiteUser user);
        Task<int> InviteUserToSite(DirectSiteInvitation invite);
        Task<List<MobileAppUrl>> GetAppUrls();
        Task<int> RespondToSiteInvite(DirectSiteInvitationResponse invResponse);
        Task<List<DirectSiteUser>> GetAllUsersForSites();
        Task<List<DirectSchedule>> GetAllSchedulesForSites();
        Task<List<Notification>> GetNotifications();
        Task<int> GetUnreadNotificationCount();
        Task MarkNotificationRead(string notificationId);
        Task DeleteNotification(string notificationId);
        /// <summary>
        /// Deletes several notifications in one call from a list of string ids, where
        /// DeleteNotification takes just one.
        /// </summary>
        Task DeleteMultipleNotifications(List<string> notificationsIds);
        /// <summary>
        /// Takes the current registration id and the push handle, and returns a registration id as
        /// a string.
        /// </summary>
        Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle);
        /// <summary>
        /// Unregisters by push handle, despite the method's name.
        /// </summary>
        Task UnregisterFromNotificationsByRegistrationId(string pnsHandle);
        Task<DirectZone> CreateZone(AddZoneRequest zoneToAdd);
        Task<DirectSite> CreateSite(AddSiteRequest siteToAdd);
        /// <summary>
        /// Overrides and the zone temperature and lock updates each return a
        /// DirectApplianceCommandResponse rather than a bare Task.
        /// </summary>
        Task<DirectApplianceCommandResponse> ApplySiteOverride(SiteOverrideRequest siteOverrideRequest);
        Task<DirectApplianceCommandResponse> ApplyZoneOverride(ZoneOverrideRequest zoneOverrideRequest);
        Task<DirectApplianceCommandResponse> UpdateZoneComfortTemperature(UpdateZoneTempRequest zoneTempRequest);
        Task<DirectApplianceCommandResponse> UpdateZoneEcoTemperature(UpdateZoneTempRequest zoneTempRequest);
        Task<DirectApplianceCommandResponse> UpdateZoneLock(UpdateZoneLockRequest zoneLockRequest);
        /// <summary>
        /// A zone is fetched by both its site id and its zone id.
        /// </summary>
        Task<DirectZone> GetZone(Guid siteId, Guid zoneId);
        Task<DirectSchedule> CreateSchedule(AddScheduleRequest addScheduleRequest);
        Task DeleteSchedule(DirectSchedule directSchedule);
        Task UpdateSchedulePeriods(UpdateSchedulePeriodsRequest updateRequest);
        Task UpdateScheduleForZones(UpdateScheduleForZonesRequest updateRequest);
        Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest);
        Task UpdateSite(AddEditDirectSite site);
        Task<int> TransferOwnership(TransferOwnershipRequest transferRequest);
        Task DeleteSite(DirectSite site);
        Task RenameAppliance(DirectApplianceParameter appliance);
        Task DeleteAppliance(DirectApplianceParameter appliance);
        Task DeleteZone(DeleteDirectZoneRequest zone);
        Task UpdateZone(AddEditDirectZone zone);
        Task OverwriteSchedules(OverwriteSchedulesRequest updateRequest);
        Task<int> DeleteAccount();
        Task AcceptTermsAndConditions();
        Task AddOrUpdateMobileAppUserRecord();
        Task<VoiceTestResponse> RunVoiceReadinessTest();
        /// <summary>
        /// Sends a list of changes and returns a list of results.
        /// </summary>
        Task<List<VoiceTestResult>> ApplyChangesAndRerunVoiceTest(List<VoiceTestChange> voiceTestChanges);
        Task EditProfile(EditProfileRequest request);
        Task<string> GetMinimumAppVersionByMobileAppName();
        Task<User> GetUserDetails();
        /// <summary>
        /// Returns a UserContext, the same type IAuthenticationService returns after sign-in.
        /// </summary>
        Task<UserContext> UpdatePhoneNumber(string phoneNumber);
        Task UpdateUserPreferences(UpdateUserPreferencesRequest request);
        Task<List<FeatureToggleGroup>> GetFeatureToggles();
    }
}
