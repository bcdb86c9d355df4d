namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's operating system version.
    /// </summary>
    public interface IOSVersionHelper
    {
        /// <summary>Whether the phone runs a version above Android 6.</summary>
        bool IsGreaterThanAndroid6();
    }
}
