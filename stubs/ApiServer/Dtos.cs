// Stand-in for the QuaraRia cloud API: the JSON shapes it reads and writes, named as the app's models name
// them (PascalCase, enums as numbers). Several classes are both the server's state and its answer.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ApiServer
{
    #region Identity

    /// <summary>
    /// A registered user, keyed by the token's subject (oid).
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public int? IsActive { get; set; }
        public object Group { get; set; }
        public bool TermsAccepted { get; set; }
        public string Country { get; set; }
        public bool AgreedToMarketing { get; set; }
        public bool AgreedToThirdPartyMarketing { get; set; }
        public bool AgreedToLogging { get; set; }
        public bool NoDbRecord { get; set; }

        /// <summary>
        /// The device and app version the app last reported (AddOrUpdateMobileAppUserRecord).
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> MobileAppRecord { get; set; } = new Dictionary<string, string>();
    }

    public class LogonResult
    {
        public User User { get; set; }
        public List<DirectSite> Sites { get; set; }
    }

    /// <summary>
    /// The app's UserContext as UpdatePhoneNumber echoes it.
    /// </summary>
    public class UserContext
    {
        public string PhoneNumber { get; set; }
    }

    public class EditProfileRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool? AgreedToBeContacted { get; set; }
        public string Country { get; set; }
    }

    public class UpdateUserPreferencesRequest
    {
        public bool AgreedToMarketing { get; set; }
        public bool AgreedToThirdPartyMarketing { get; set; }
        public bool AgreedToLogging { get; set; }
    }

    public class MobileAppUrl
    {
        public int MobileAppId { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
    }

    public class FeatureToggleGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsVisible { get; set; }
    }

    #endregion

    #region Sites and users

    /// <summary>
    /// A site with its members and pending invitations (state).
    /// </summary>
    public class Site
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int? TimeZoneId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public List<Member> Members { get; set; } = new List<Member>();
        public List<Invitation> Invitations { get; set; } = new List<Invitation>();
    }

    public class Member
    {
        public string UserId { get; set; }
        public string RoleName { get; set; }
    }

    public class Invitation
    {
        public string Email { get; set; }
        public string InviterId { get; set; }
    }

    public class DirectSite
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int NumberOfZones { get; set; }
        public int ConnectionState { get; set; }
        public int? TimeZoneId { get; set; }
        public string Timezone { get; set; }
        public string TimeZoneName { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string RoleName { get; set; }
        public bool IsDefault { get; set; }
        public string PrimaryUserEmail { get; set; }
    }

    public class AddEditDirectSite
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int? TimeZoneId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public class AddSiteRequest
    {
        public AddEditDirectSite SiteDetails { get; set; }
        public int RetryCount { get; set; }
    }

    public class TransferOwnershipRequest
    {
        public Guid SiteId { get; set; }
        public Guid ToUserId { get; set; }
    }

    public class DirectSiteUser
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RoleName { get; set; }
        public bool IsPendingInvitation { get; set; }
    }

    public class DirectSiteInvitation
    {
        public Guid SiteId { get; set; }
        public string EmailAddress { get; set; }
    }

    public class DirectSiteInvitationResponse
    {
        public Guid SiteId { get; set; }
        public string SecondaryUserId { get; set; }
        public bool InvitationAccepted { get; set; }
    }

    public class Timezone
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string TimeZone { get; set; }
    }

    public class PredefinedZone
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }

    #endregion

    #region Zones and appliances

    /// <summary>
    /// A zone (state); PredefinedZone, the embedded schedule and DirectAppliances are filled when it is sent.
    /// </summary>
    public class DirectZone
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
        public string ZoneName { get; set; }
        public string ZoneSubText { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
        public int? PredefinedZoneId { get; set; }
        public PredefinedZone PredefinedZone { get; set; }
        public DirectZoneSetting DirectZoneSetting { get; set; }
        public List<DirectAppliance> DirectAppliances { get; set; }
    }

    public class DirectZoneSetting
    {
        public Guid Id { get; set; }
        public short ComfortTemp { get; set; }
        public short EcoTemp { get; set; }
        public short CurrentMode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
        public Guid ScheduleId { get; set; }
        public short LockStatus { get; set; }
        public DirectSchedule DirectSchedule { get; set; }
    }

    public class AddEditDirectZone
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
        public string ZoneName { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
        public int? PredefinedZoneId { get; set; }
    }

    public class AddZoneRequest
    {
        public AddEditDirectZone ZoneDetails { get; set; }
        public int RetryCount { get; set; }
    }

    /// <summary>
    /// The site- and zone-scoped requests that carry ids only or one value: DirectZoneParameter,
    /// DeleteDirectZoneRequest (Id), SiteOverrideRequest, ZoneOverrideRequest, UpdateZoneTempRequest,
    /// UpdateZoneLockRequest.
    /// </summary>
    public class ZoneRequest
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short Mode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
        public short NewTemperature { get; set; }
        public short LockStatus { get; set; }
    }

    public class UpdateZoneForAppliancesRequest
    {
        public Guid SiteId { get; set; }
        public List<string> ApplianceIds { get; set; }
        public Guid NewZoneId { get; set; }
    }

    public class UpdateScheduleForZonesRequest
    {
        public Guid SiteId { get; set; }
        public List<Guid> ZoneIds { get; set; }
        public Guid NewScheduleId { get; set; }
    }

    public class DirectApplianceCommandResponse
    {
        public Guid SiteId { get; set; }
        public bool DatabaseUpdated { get; set; }
        public List<DirectApplianceCommandResult> DirectApplianceCommandResults { get; set; }
    }

    public class DirectApplianceCommandResult
    {
        public string ApplianceId { get; set; }
        public string Result { get; set; }
        public bool IsException { get; set; }
    }

    /// <summary>
    /// An appliance of the factory catalogue (state); SiteId and OwnerId say where it is assigned.
    /// </summary>
    public class DirectAppliance
    {
        public string Id { get; set; }
        public Guid ZoneId { get; set; }
        public string ZoneName { get; set; }
        public string FriendlyName { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public string ProductModelName { get; set; }
        public bool IsConnected { get; set; }
        public DateTime? InstallationDate { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string SeriesIdentifier { get; set; }

        [JsonIgnore]
        public string Pin { get; set; }

        [JsonIgnore]
        public Guid? SiteId { get; set; }

        [JsonIgnore]
        public string OwnerId { get; set; }

        /// <summary>
        /// A copy to send, carrying the security code the caller proved to know.
        /// </summary>
        public DirectAppliance WithCode(string code)
        {
            var copy = (DirectAppliance)MemberwiseClone();
            copy.SecurityCode = code;
            return copy;
        }
    }

    public class DirectApplianceParameter
    {
        public string Id { get; set; }
        public Guid SiteId { get; set; }
        public string SecurityCode { get; set; }
        public DirectAppliance DirectAppliance { get; set; }
    }

    public class AddApplianceRequest
    {
        public string Id { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public string ApplianceFriendlyName { get; set; }
        public string ProductModelName { get; set; }
        public bool TakeOwnershipFromCurrentPrimaryUser { get; set; }
        public int RetryCount { get; set; }
    }

    public class VerifyOrAddDirectApplianceResult
    {
        public int ResultCode { get; set; }
        public DirectAppliance DirectAppliance { get; set; }
        public object ExtraVerificationInfo { get; set; }
    }

    #endregion

    #region Schedules

    /// <summary>
    /// A schedule (state); SiteName is filled when it is sent.
    /// </summary>
    public class DirectSchedule
    {
        public Guid Id { get; set; }
        public Guid? SiteId { get; set; }
        public string SiteName { get; set; }
        public string ScheduleName { get; set; }
        public string ScheduleDescription { get; set; }
        public bool IsDefault { get; set; }
        public bool IsReadOnly { get; set; }
        public List<DirectSchedulePeriod> DirectSchedulePeriods { get; set; } = new List<DirectSchedulePeriod>();
    }

    public class DirectSchedulePeriod
    {
        public Guid ScheduleId { get; set; }
        public short DayOfWeek { get; set; }
        public short StartTime { get; set; }
        public short Mode { get; set; }
    }

    public class AddScheduleRequest
    {
        public Guid CopyScheduleFromId { get; set; }
        public string CopyScheduleFromName { get; set; }
        public Guid SiteId { get; set; }
        public string ScheduleName { get; set; }
        public string ScheduleDescription { get; set; }
        public int RetryCount { get; set; }
    }

    public class UpdateSchedulePeriodsRequest
    {
        public Guid SiteId { get; set; }
        public Guid ScheduleId { get; set; }
        public List<DirectSchedulePeriod> Periods { get; set; }
    }

    public class DirectScheduleParameter
    {
        public Guid DirectScheduleId { get; set; }
        public Guid SiteId { get; set; }
    }

    public class OverwriteSchedulesRequest
    {
        public Guid SiteId { get; set; }
        public Guid ScheduleId { get; set; }
        public List<Guid> ScheduleIdsToOverwrite { get; set; }
    }

    #endregion

    #region Notifications and voice test

    public class Notification
    {
        public string Id { get; set; }
        public string RecipientId { get; set; }
        public string SenderId { get; set; }
        public Guid SiteId { get; set; }
        public DateTime CreatedOn { get; set; }
        public string NType { get; set; }
        public string NSubtype { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string SenderFirstName { get; set; }
        public string SenderLastName { get; set; }
        public bool IsRead { get; set; }
    }

    public class RegisterNotificationRequest
    {
        public string RegistrationId { get; set; }
        public string PnsHandle { get; set; }
    }

    public class VoiceTestResponse
    {
        public int NumberOfSites { get; set; }
        public List<VoiceTestResult> VoiceTestResults { get; set; }
    }

    public class VoiceTestResult
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public int NumberOfZonesInSite { get; set; }
        public Guid ZoneId { get; set; }
        public string ZoneName { get; set; }
        public PredefinedZone PredefinedZone { get; set; }
        public bool IsError { get; set; }
        public int TestRowType { get; set; }
    }

    public class VoiceTestChange
    {
        public Guid SiteId { get; set; }
        public string NewSiteName { get; set; }
        public Guid ZoneId { get; set; }
        public PredefinedZone NewPredefinedZone { get; set; }
        public int TestRowType { get; set; }
    }

    #endregion
}
