using System.Globalization;

namespace MobileControls.Common.DependancyService
{
    /// <summary>
    /// The phone's language and country (a platform service found through DependencyService).
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Each platform implements these; shared code reaches them only through DependencyService.
        /// </summary>
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
        string GetCountry();
    }
}
