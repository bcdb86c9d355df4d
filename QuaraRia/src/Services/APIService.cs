/*
 * Wraps the server's HTTP API for the app. Each public method serializes its arguments to a JSON
 * string with Newtonsoft.Json and passes it, along with a fixed relative route, to one of two
 * injected clients, then returns whatever typed result that client gives back. Calls without a
 * body go through GetSecureAsync; calls with a body go through PostSecureAsync, or
 * PostSecureAsyncNoRes when nothing comes back. The class holds no state beyond the two clients,
 * so its methods can be called in any order. A few methods reorder the returned lists or rewrite
 * an override end time before sending.
 */
using System;
using System.Threading.Tasks;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using Microsoft.Identity.Client;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;

namespace QuaraRia.Services
{
    public class APIService : IAPIService
    {
        /// <summary>
        /// Used by every method except the two that go through _guestClient.
        /// </summary>
        private readonly IClient _client;
        /// <summary>
        /// Used only by GetAppUrls and GetMinimumAppVersionByMobileAppName; everything else goes
        /// through _client.
        /// </summary>
        private readonly IGuestClient _guestClient;

        /// <summary>
        /// Both clients are stored as given with no null check, so a null argument only shows up as
        /// a NullReferenceException in the first method that uses that client.
        /// </summary>
        public APIService(IClient client, IGuestClient guestClient)
        {
            _client = client;
            _guestClient = guestClient;
        }

        public async Task<LogonResult> SyncUserDetails(AuthenticationResult ar)
        {
            // Unlike the other reads, this passes the MSAL AuthenticationResult instead of the
            // numeric argument, so it goes through a different GetSecureAsync overload.
            return await _client.GetSecureAsync<LogonResult>("/api/Identity/RegisterNewUserReturnHubsAndSites", ar, false);
        }

        public async Task<List<DirectSite>> GetSites()
        {
            return await _client.GetSecureAsync<List<DirectSite>>("/api/DirectSite/GetUserSites", 50000, false);
        }

        public async Task<VerifyOrAddDirectApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, Guid siteId)
        {
            // Builds the parameter object from the three separate arguments rather than taking a
            // ready model, then serializes it as the POST body.
            var parms = JsonConvert.SerializeObject(new DirectApplianceParameter { Id = applianceId, SiteId = siteId, SecurityCode = securityCode });
            return await _client.PostSecureAsync<VerifyOrAddDirectApplianceResult>("/api/DirectAppliance/VerifyApplianceIdAndCode", parms);
        }

        public async Task<VerifyOrAddDirectApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest)
        {
            var parms = JsonConvert.SerializeObject(addApplianceRequest);
            return await _client.PostSecureAsync<VerifyOrAddDirectApplianceResult>("/api/DirectAppliance/AddAppliance", parms);
        }

        public async Task<List<DirectZone>> GetZonesForSite(Guid siteId)
        {
            // The site id goes in the query string in Guid's default hyphenated form, for example
            // SiteId=xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
            var zones = await _client.GetSecureAsync<List<DirectZone>>($"/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId={siteId}", 50000, false);
            // Zones without a PredefinedZone have a null sort key, and nulls sort first, so custom
            // zones come first, ordered by ZoneName. Predefined zones follow, ordered by Order and
            // then Name. For example, custom Garage, Kitchen with Order 2 and Lounge with Order 1
            // come out as Garage, Lounge, Kitchen. A null list from the client makes OrderBy throw
            // ArgumentNullException.
            return zones.OrderBy(x => x.PredefinedZone?.Order).ThenBy(x => x.PredefinedZone != null ? x.PredefinedZone?.Name : x.ZoneName).ToList();
        }

        public async Task<List<Timezone>> GetTimezones()
        {
            return await _client.GetSecureAsync<List<Timezone>>("/api/Hubs/FetchTimezoneDetails", 50000, false);
        }

        public async Task<List<PredefinedZone>> GetPredefinedZones()
        {
            var predefinedZones = await _client.GetSecureAsync<List<PredefinedZone>>("/api/DirectSite/FetchPredefinedZones", 50000, false);
            // OrderBy is a stable sort, so predefined zones that share an Order value keep the
            // order the server sent them in.
            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        public async Task<bool> RemoveUserFromSite(DirectSiteUser user)
        {
            var parms = JsonConvert.SerializeObject(user);
            return await _client.PostSecureAsync<bool>("/api/DirectSite/RemoveUserFromSite", parms);
        }

        public async Task<int> InviteUserToSite(DirectSiteInvitation invite)
        {
            var parms = JsonConvert.SerializeObject(invite);
            return await _client.PostSecureAsync<int>("/api/DirectSite/InviteUserToSite", parms);
        }

        public async Task<List<MobileAppUrl>> GetAppUrls()
        {
            // Reads the app URL list through the guest client rather than _client.
            return await _guestClient.GetSecureAsync<List<MobileAppUrl>>("/api/Identity/GetAppUrls", 50000, false);
        }

        public async Task<int> RespondToSiteInvite(DirectSiteInvitationResponse invResponse)
        {
            var parms = JsonConvert.SerializeObject(invResponse);
            return await _client.PostSecureAsync<int>("/api/DirectSite/AcceptRejectInvitationToSite", parms);
        }

        public async Task<List<DirectSiteUser>> GetAllUsersForSites()
        {
            return await _client.GetSecureAsync<List<DirectSiteUser>>("/api/DirectSite/GetAllUsersForSites", 50000, false);
        }

        public async Task<List<DirectSchedule>> GetAllSchedulesForSites()
        {
            return await _client.GetSecureAsync<List<DirectSchedule>>("/api/DirectSite/GetAllSchedulesForSites", 50000, false);
        }

        public async Task<List<Notification>> GetNotifications()
        {
            return await _client.GetSecureAsync<List<Notification>>("/api/Notification/GetNotifications", 50000, false);
        }

        public async Task<int> GetUnreadNotificationCount()
        {
            // Returns a bare int count rather than a list, so no deserialization into a model type
            // is involved.
            return await _client.GetSecureAsync<int>("/api/Notification/GetUnreadInAppNotificationCount", 50000, false);
        }

        public async Task MarkNotificationRead(string notificationId)
        {
            // Serializing a bare string produces a quoted JSON string literal, so an id abc is
            // sent as "abc" including the quotes, not as raw text. DeleteNotification,
            // UnregisterFromNotificationsByRegistrationId and UpdatePhoneNumber send their strings
            // the same way.
            var parms = JsonConvert.SerializeObject(notificationId);
            await _client.PostSecureAsyncNoRes("/api/Notification/MarkNotificationAsRead", parms);
        }

        public async Task DeleteNotification(string notificationId)
        {
            var parms = JsonConvert.SerializeObject(notificationId);
            await _client.PostSecureAsyncNoRes("/api/Notification/DeleteInAppNotification", parms);
        }

        public async Task DeleteMultipleNotifications(List<string> notificationsIds)
        {
            // All ids go in one request as a JSON array, for example ["a","b"], instead of one
            // DeleteNotification call per id.
            var parms = JsonConvert.SerializeObject(notificationsIds);
            await _client.PostSecureAsyncNoRes("/api/Notification/DeleteInAppNotifications", parms);
        }

        public async Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle)
        {
            // Sends both the registration id passed in and the push handle in one object, and
            // returns the string the server replies with.
            var parms = JsonConvert.SerializeObject(new RegisterNotificationRequest
            {
                RegistrationId = registrationId,
                PnsHandle = pnsHandle
            });

            return await _client.PostSecureAsync<string>("/api/Notification/RegisterForNotificationsAndGetRegistrationId", parms);
        }

        public async Task UnregisterFromNotificationsByRegistrationId(string pnsHandle)
        {
            var parms = JsonConvert.SerializeObject(pnsHandle);
            // Posts with HttpResponseMessage as the result type and discards the returned value,
            // so callers only await completion.
            await _client.PostSecureAsync<HttpResponseMessage>("/api/Notification/UnregisterFromNotificationsByRegistrationId", parms);
        }

        public async Task<DirectZone> CreateZone(AddZoneRequest zoneToAdd)
        {
            var parms = JsonConvert.SerializeObject(zoneToAdd);
            return await _client.PostSecureAsync<DirectZone>("/api/DirectZones/CreateNewZone", parms);
        }
        
        public async Task<DirectSite> CreateSite(AddSiteRequest siteToAdd)
        {
            var parms = JsonConvert.SerializeObject(siteToAdd);
            return await _client.PostSecureAsync<DirectSite>("/api/DirectSite/CreateNewSite", parms);
        }

        public async Task<DirectApplianceCommandResponse> ApplySiteOverride(SiteOverrideRequest siteOverrideRequest)
        {
            // OverrideDateTo is converted with App.GetUtcDateTimeForSiteTimeZone before
            // serializing. The request is changed in place, so after the call the caller's object
            // holds the converted value. Passing that same object again would run the already
            // converted time through the conversion a second time. A null end time stays null and
            // is sent as null.
            if (siteOverrideRequest.OverrideDateTo.HasValue)
            {
                siteOverrideRequest.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(siteOverrideRequest.OverrideDateTo.Value);
            }

            var parms = JsonConvert.SerializeObject(siteOverrideRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectSite/UpdateSiteMode", parms);
        }

        public async Task<DirectApplianceCommandResponse> ApplyZoneOverride(ZoneOverrideRequest zoneOverrideRequest)
        {
            // Same in-place end time conversion as ApplySiteOverride, applied to the zone request
            // before it is posted to the zone route.
            if (zoneOverrideRequest.OverrideDateTo.HasValue)
            {
                zoneOverrideRequest.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(zoneOverrideRequest.OverrideDateTo.Value);
            }

            var parms = JsonConvert.SerializeObject(zoneOverrideRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneMode", parms);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneComfortTemperature(UpdateZoneTempRequest zoneTempRequest)
        {
            // Comfort and eco temperature updates share the UpdateZoneTempRequest model and differ
            // only in the route they post to.
            var parms = JsonConvert.SerializeObject(zoneTempRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneComfortTemperature", parms);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneEcoTemperature(UpdateZoneTempRequest zoneTempRequest)
        {
            var parms = JsonConvert.SerializeObject(zoneTempRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneEcoTemperature", parms);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneLock(UpdateZoneLockRequest zoneLockRequest)
        {
            var parms = JsonConvert.SerializeObject(zoneLockRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneLock", parms);
        }

        public async Task<DirectZone> GetZone(Guid siteId, Guid zoneId)
        {
            // Fetches a single zone with a POST that carries both ids in the body, unlike
            // GetZonesForSite, which puts the site id in the query string.
            var parms = JsonConvert.SerializeObject(new DirectZoneParameter { SiteId = siteId, ZoneId = zoneId });
            var zone = await _client.PostSecureAsync<DirectZone>("/api/DirectZones/GetZone", parms);
            return zone;
        }

        public async Task<DirectSchedule> CreateSchedule(AddScheduleRequest addScheduleRequest)
        {
            var parms = JsonConvert.SerializeObject(addScheduleRequest);
            return await _client.PostSecureAsync<DirectSchedule>("/api/DirectSchedule/CreateSchedule", parms);
        }

        public async Task DeleteSchedule(DirectSchedule directSchedule)
        {
            // Only the schedule's Id and SiteId are sent. SiteId is nullable, and .Value throws
            // InvalidOperationException when it is empty, so the schedule must carry a site id
            // before it can be deleted.
            var parms = JsonConvert.SerializeObject(new DirectScheduleParameter { DirectScheduleId = directSchedule.Id, SiteId = directSchedule.SiteId.Value });
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/DeleteSchedule", parms);
        }

        public async Task UpdateSchedulePeriods(UpdateSchedulePeriodsRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/UpdateSchedulePeriods", parms);
        }

        public async Task UpdateScheduleForZones(UpdateScheduleForZonesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateScheduleForZones", parms);
        }

        public async Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateZoneForAppliances", parms);
        }

        public async Task UpdateSite(AddEditDirectSite site)
        {
            // The whole site model is serialized as the body, and no result is read back, so the
            // caller keeps its own copy of the updated values.
            var parms = JsonConvert.SerializeObject(site);
            await _client.PostSecureAsyncNoRes("/api/DirectSite/UpdateSite", parms);
        }

        public async Task<int> TransferOwnership(TransferOwnershipRequest transferRequest)
        {
            var parms = JsonConvert.SerializeObject(transferRequest);
            // Returns an int from the server rather than an updated site, so the caller works out
            // the outcome from that number alone.
            return await _client.PostSecureAsync<int>("/api/DirectSite/TransferOwnership", parms);
        }

        public async Task DeleteSite(DirectSite site)
        {
            var parms = JsonConvert.SerializeObject(site);
            // Sends the full DirectSite object as the body, not just its id.
            await _client.PostSecureAsyncNoRes("/api/DirectSite/DeleteSite", parms);
        }

        public async Task RenameAppliance(DirectApplianceParameter appliance)
        {
            var parms = JsonConvert.SerializeObject(appliance);
            // Renaming posts the appliance parameter to the general UpdateAppliance route; no
            // route is specific to names.
            await _client.PostSecureAsyncNoRes("/api/DirectAppliance/UpdateAppliance", parms);
        }

        public async Task DeleteAppliance(DirectApplianceParameter appliance)
        {
            var parms = JsonConvert.SerializeObject(appliance);
            await _client.PostSecureAsyncNoRes("/api/DirectAppliance/DeleteAppliance", parms);
        }

        public async Task DeleteZone(DeleteDirectZoneRequest zone)
        {
            var parms = JsonConvert.SerializeObject(zone);
            // Zone deletion posts to a DirectSite route, while UpdateZone and CreateZone post to
            // DirectZones routes.
            await _client.PostSecureAsyncNoRes("/api/DirectSite/DeleteZone", parms);
        }

        public async Task UpdateZone(AddEditDirectZone zone)
        {
            var parms = JsonConvert.SerializeObject(zone);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateZone", parms);
        }

        public async Task OverwriteSchedules(OverwriteSchedulesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/OverwriteSchedules", parms);
        }

        public async Task<int> DeleteAccount()
        {
            // Takes no argument, so the body is just a serialized empty string.
            // AcceptTermsAndConditions and AddOrUpdateMobileAppUserRecord send the same body to
            // their own routes.
            var parms = JsonConvert.SerializeObject(string.Empty);
            return await _client.PostSecureAsync<int>("/api/Identity/DeleteUser", parms);
        }

        public async Task AcceptTermsAndConditions()
        {
            var parms = JsonConvert.SerializeObject(string.Empty);
            await _client.PostSecureAsyncNoRes("/api/Identity/AcceptTermsAndConditions", parms);
        }

        public async Task AddOrUpdateMobileAppUserRecord()
        {
            var parms = JsonConvert.SerializeObject(string.Empty);
            await _client.PostSecureAsyncNoRes("/api/Identity/AddOrUpdateMobileAppUserRecord", parms);
        }

        public async Task<VoiceTestResponse> RunVoiceReadinessTest()
        {
            return await _client.GetSecureAsync<VoiceTestResponse>("/api/DirectSite/RunVoiceReadinessTest", 50000, false);
        }

        public async Task<List<VoiceTestResult>> ApplyChangesAndRerunVoiceTest(List<VoiceTestChange> voiceTestChanges)
        {
            var parms = JsonConvert.SerializeObject(voiceTestChanges);
            // The whole change list goes in one request, and the reply is a list of
            // VoiceTestResult rather than the single VoiceTestResponse that RunVoiceReadinessTest
            // returns.
            return await _client.PostSecureAsync<List<VoiceTestResult>>("/api/DirectSite/ApplyChangesAndRerunVoiceTest", parms);
        }

        public async Task EditProfile(EditProfileRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes("/api/Identity/EditProfile", parms);
        }

        public async Task<string> GetMinimumAppVersionByMobileAppName()
        {
            // Goes through the guest client and passes 15000 as the numeric argument, where every
            // other read that passes a number uses 50000.
            return await _guestClient.GetSecureAsync<string>("/api/Identity/GetMinimumAppVersionByMobileAppName", 15000, false);
        }

        public async Task<User> GetUserDetails()
        {
            // This route returns a User model, while UpdatePhoneNumber returns a UserContext; the
            // two methods deserialize into different types.
            return await _client.GetSecureAsync< User> ("/api/Identity/GetUserContext", 50000, false);
        }

        public async Task<UserContext> UpdatePhoneNumber(string phoneNumber)
        {
            var parms = JsonConvert.SerializeObject(phoneNumber);
            // The phone number is sent as a quoted JSON string, and the reply is deserialized into
            // a UserContext.
            return await _client.PostSecureAsync<UserContext>("/api/Identity/UpdatePhoneNumber", parms);
        }

        public async Task UpdateUserPreferences(UpdateUserPreferencesRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            // Posts the whole preferences request with no result, so any values the server changes
            // are not returned to the caller.
            await _client.PostSecureAsyncNoRes("/api/Identity/UpdateUserPreferences", parms);
        }

        public async Task<List<FeatureToggleGroup>> GetFeatureToggles()
        {
            return await _client.GetSecureAsync<List<FeatureToggleGroup>>("/api/FeatureToggles/GetFeatureToggles", 50000, false);
        }
    }
}
