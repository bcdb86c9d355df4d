namespace QuaraRia.Model.AdviceModels
{
    /// <summary>The days of a schedule week, numbered as DirectSchedulePeriod.DayOfWeek (Monday = 0).</summary>
    public enum Days
    {
        /// <summary>
        /// Do not reorder: each member's number is its stored day index.
        /// </summary>
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday,
    }
}
