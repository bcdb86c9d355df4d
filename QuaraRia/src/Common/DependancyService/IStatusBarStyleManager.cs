namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's status bar.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        /// <summary>
        /// These are separate calls with no shared state, so whoever hides the bar shows it again.
        /// </summary>
        void ShowStatusBar();

        void HideStatusBar();
    }
}
