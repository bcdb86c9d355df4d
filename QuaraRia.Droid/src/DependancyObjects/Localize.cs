using System.Globalization;
using System.Threading;
using MobileControls.Common.DependancyService;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.Localize))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// The phone's language and country (Java's default locale) as .NET cultures.
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// The culture of the phone's locale (language_COUNTRY), else of its language, else English.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            // Java writes locales with an underscore ("en_US"), while .NET cultures use a hyphen
            // ("en-US"). The bare language ("en") is tried when .NET lacks the regional culture.
            foreach (var name in new[] { locale.ToString().Replace("_", "-"), locale.Language })
            {
                try
                {
                    return new CultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            // Reached only when .NET knows neither name.
            return new CultureInfo("en");
        }

        public void SetLocale(CultureInfo ci)
        {
            // This changes only the calling thread's cultures; other threads keep theirs.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// The phone's country (ISO 3166 two-letter code).
        /// </summary>
        public string GetCountry()
        {
            // Empty when the locale names no country.
            return Java.Util.Locale.Default.Country;
        }
    }
}
