namespace QuaraRia.Model
{
    /// <summary>How long an override lasts.</summary>
    public enum OverrideDuration
    {
        Continuous,
        UntilNextScheduleChange,
        UntilDate,
    }

    /// <summary>The API's answer to an invitation (InviteUserToSite).</summary>
    public enum SiteInvitationResult
    {
        /// <summary>
        /// These numbers are the API's answer codes; keep them unchanged.
        /// </summary>
        InternalServerError = 0,
        Success = 1,
        InviteAlreadyPending = 2,
        EmailAlreadyAdded = 3,
        UserAlreadyHasAccess = 4,
    }

    /// <summary>
    /// A zone's current mode in the older converters' vocabulary: the numbers of ApplianceMode
    /// (ForDuration = until the next schedule change, Manual/OverridesOff = continuous, UntilDate = timed; Off = away).
    /// </summary>
    public enum ZoneMode : short
    {
        /// <summary>
        /// Stored as short. Each number matches ApplianceMode, so do not renumber.
        /// </summary>
        Schedule = 0,
        OverridesOffForDuration = 1,
        OverridesOff = 2,
        OverridesOffUntilDate = 3,
        OverridesComfortForDuration = 4,
        ManualComfort = 5,
        OverridesComfortUntilDate = 6,
        OverridesEcoForDuration = 7,
        ManualEco = 8,
        OverridesEcoUntilDate = 9,
    }
}
