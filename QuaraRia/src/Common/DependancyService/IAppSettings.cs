namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's settings page of this app (where permissions are given).
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// Returns nothing, so any change made there must be checked afterwards.
        /// </summary>
        void OpenAppSettings();
    }
}
