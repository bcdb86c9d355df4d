global using ScheduleMode = QuaraRia.Common.Constants.ScheduleMode;
global using VerifyOrAddApplianceExtraVerificationInfoType = QuaraRia.Common.Constants.EExtraVerificationInfoType;

namespace QuaraRia.Common.Constants
{
    #region Modes (numbers shared with the API, see DirectZoneSetting.NextPeriodString)

    /// <summary>
    /// A zone's mode as the API stores it (DirectZoneSetting.CurrentMode): 0 follows the schedule; then per mode
    /// "until the next schedule change" (Now), continuous (Constant) and until a date (Timed). Eco, Comfort, Away and
    /// Off are the schedule-period modes (the numbers of <see cref="ScheduleMode"/>).
    /// </summary>
    public enum ApplianceMode
    {
        /// <summary>
        /// These numbers are shared with the API, so none may be changed.
        /// </summary>
        Timer = 0,
        AwayNow = 1,
        AwayConstant = 2,
        AwayTimed = 3,
        ComfortNow = 4,
        ComfortConstant = 5,
        ComfortTimed = 6,
        EcoNow = 7,
        EcoConstant = 8,
        EcoTimed = 9,
        /// <summary>
        /// Eco to Off take ScheduleMode's numbers 1 to 4, the same as AwayNow to ComfortNow; Eco
        /// and AwayNow are both 1. One switch cannot have cases for both names of a value.
        /// </summary>
        Eco = ScheduleMode.Eco,
        Comfort = ScheduleMode.Comfort,
        Away = ScheduleMode.Away,
        Off = ScheduleMode.Off,
    }

    /// <summary>
    /// A zone's current mode in the override vocabulary: the same numbers as <see cref="ApplianceMode"/>
    /// (CountDown = continuous); Away is only the override the user picks.
    /// </summary>
    public enum OverrideMode
    {
        /// <summary>
        /// This enum has the same numbers as ApplianceMode, 0 to 9. A cast between the two keeps
        /// the number: ComfortConstant (5) becomes ComfortCountDown.
        /// </summary>
        Schedule = 0,
        OverrideAway = 1,
        RelationshipAwayGOOD = 2,
        RelationshipAwayWARNING = 3,
        Comfort = 4,
        ComfortCountDown = 5,
        ComfortFrostFree = 6,
        Eco = 7,
        EcoCountDown = 8,
        EcoFrostFree = 9,
        /// <summary>
        /// 10 has no ApplianceMode counterpart.
        /// </summary>
        Away = 10,
    }

    /// <summary>The mode of a schedule period (DirectSchedulePeriod.Mode).</summary>
    public enum ScheduleMode : short
    {
        /// <summary>
        /// The enum is short so that its values match the keys of ShortToModeText. It starts at 1,
        /// so the default 0 names no mode.
        /// </summary>
        Eco = 1,
        Comfort = 2,
        Away = 3,
        Off = 4,
        FrostProtection = 5,
        Shutdown = 6,
    }

    #endregion

    #region Server results

    /// <summary>The API's answer to a transfer of ownership.</summary>
    public enum SiteTransferStatus
    {
        Success,
        NotCurrentPrimary,
        UserDoesNotExist,
    }

    /// <summary>DirectSite.ConnectionState values the app sets.</summary>
    public enum ConnectionState
    {
        Offline = 1,
    }

    /// <summary>User.IsActive values.</summary>
    public enum UserStatus
    {
        /// <summary>
        /// Blocked is 0, the default of an int that was never set.
        /// </summary>
        Blocked = 0,
        Active = 1,
    }

    /// <summary>Why a verified appliance needs more than its id and PIN (also named VerifyOrAddApplianceExtraVerificationInfoType).</summary>
    public enum EExtraVerificationInfoType
    {
        WrongMobileApp = 1,
    }

    #endregion

    #region App states and page modes

    /// <summary>
    /// These enums have no explicit values, so they number from 0 in order of declaration.
    /// </summary>
    public enum OverridePopupMode { SiteOverride, ZoneOverrride, ZoneOverrrideModePreselected }

    public enum SchedulePeriodTimePopupMode { Add, Edit }

    public enum DialogButtonType { Timer, Eco, Comfort, Away }

    public enum SelectSiteMode { SiteOverview, Schedule, ApplyScheduleTo, CopyScheduleTo, User }

    public enum SelectZoneMode { CopyScheduleTo, DeleteZone, MoveMultipleAppliances, MoveSingleAppliance }

    public enum SelectScheduleMode { ChangeZoneSchedule, CopyScheduleToOtherSchedules, ImportSchedule }

    public enum PickerType { Timezone, ZoneName, Schedules }

    public enum UpdateTemperatureMode { Comfort, Eco }

    public enum AddApplianceDialogResult { ApplianceAddedSuccessfully, ConnectionToApplianceError, ValidationErrorOccurred }

    public enum AddEditApplianceBLEPageType { AddAppliance, EditAppliance }

    public enum ConnectToApplianceDialogType { AddAppliance, EditAppliance, BLEBonding, BLEBondAndRead, BLEWriteCharacteristics }

    public enum ConnectToApplianceResult { ConnectionSucceeded, ConnectionFailed, BLEError, BLEBondingError, BLEIsNotTurnedOn, BLEScanTimeout, BLEStartScanError, BLETimeout }

    public enum EFailedBLEReadWriteType { CharacteristicNotDiscovered, CharacteristicFailedRead, CharacteristicFailedWrite }

    public enum MoveApplianceSuccessPageType { SingleAppliance, MultipleAppliances, ZoneDeletedAppliancesMoved }

    public enum NotificationPopupResult { Delete, AcceptInvite, RejectInvite }

    public enum NotificationType { General, HubInvitation, SiteInvitation, UserInvitationResponse }

    public enum ESelectCountryMode { AutoPopup, ManualPopup }

    public enum ETimePickerType { OneTime }

    public enum EVoiceTestRowType { Site, Zone }

    public enum EWifiFrequency { TwoG, FiveG, Unknown }

    public enum ELinkAccountType { Alexa, Google }

    #endregion
}
