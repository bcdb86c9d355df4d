namespace QuaraRia.Helpers
{
    /// <summary>
    /// The mode vocabularies the override converters use, numbered as the API stores them.
    /// </summary>
    public static class OverrideModeEnumHelper
    {
        /// <summary>
        /// A zone's current mode (DirectZoneSetting.CurrentMode): the numbers of ApplianceMode. Locational lasts until
        /// the next schedule change, UserIndefinite is continuous, UserTimed lasts until a date.
        /// </summary>
        public enum ZoneOverrideMode
        {
            /// <summary>
            /// These numbers must equal the API's stored values. Renumbering or reordering would
            /// misread every zone's mode.
            /// </summary>
            Schedule = 0,
            AwayLocational = 1,
            AwayUserIndefinite = 2,
            AwayUserTimed = 3,
            ComfortLocational = 4,
            ComfortUserIndefinite = 5,
            ComfortUserTimed = 6,
            EcoLocational = 7,
            EcoUserIndefinite = 8,
            EcoUserTimed = 9,
        }

        /// <summary>
        /// The mode of a site.
        /// </summary>
        public enum SiteOverrideMode
        {
            /// <summary>
            /// No explicit numbers: values follow declaration order from 0, so inserting a member
            /// shifts all later ones.
            /// </summary>
            Schedule,
            Off,
            GlobalEco,
            GlobalComfort,
            GlobalAway,
            LocalEco,
            LocalComfort,
            ScheduleEco,
            ScheduleComfort,
            ScheduleAway,
        }

        /// <summary>
        /// The mode buttons of a zone's override dialog, in their order (as DialogButtonType).
        /// </summary>
        public enum ZoneHolidayAwayOverrideMode
        {
            /// <summary>
            /// The numbers are button positions in the dialog. Keep them in the same order as the
            /// buttons.
            /// </summary>
            Schedule = 0,
            Eco = 1,
            Comfort = 2,
            Away = 3,
        }

        /// <summary>
        /// The mode buttons of a site's override dialog, in their order (as DialogButtonType).
        /// </summary>
        public enum SiteHolidayAwayOverrideMode
        {
            /// <summary>
            /// Same numbering as ZoneHolidayAwayOverrideMode.
            /// </summary>
            Schedule = 0,
            Eco = 1,
            Comfort = 2,
            Away = 3,
        }

        /// <summary>
        /// The mode of the schedule period in force (DirectSchedulePeriod.Mode): the numbers of ScheduleMode.
        /// </summary>
        public enum ScheduledPeriodMode
        {
            /// <summary>
            /// Starts at 1, so default(ScheduledPeriodMode), which is 0, names no mode.
            /// </summary>
            UserAwayScheduleActiveWindow = 1,
            DayAndNightScheduleActiveWindow = 2,
            SwitchedOffBySchedule = 3,
            OfficeUseScheduleActiveWindow = 4,
        }
    }
}
