namespace MobileControls.Common.DependancyService
{
    /// <summary>
    /// The phone's location switch (a platform service found through DependencyService).
    /// </summary>
    public interface ILocationService
    {
        /// <summary>
        /// Each platform implements these; shared code reaches them only through DependencyService.
        /// </summary>
        bool IsGlobalLocationServiceEnabled();
        void EnableLocationService();
    }
}
