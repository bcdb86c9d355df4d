namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's time zone.
    /// </summary>
    public interface ITimezone
    {
        /// <summary>The IANA id of the phone's time zone (e.g. Europe/London).</summary>
        string GetTimeZone();
    }
}
