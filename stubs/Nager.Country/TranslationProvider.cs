// Stand-in for Nager.Country.Translation's TranslationProvider (package not served here): a country's name in a
// language, taken from .NET's RegionInfo (the ICU data of the machine).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nager.Country.Translation
{
    /// <summary>
    /// Translates country names.
    /// </summary>
    public class TranslationProvider
    {
        #region Fields

        private readonly Dictionary<string, string> _twoLetterCodes;

        #endregion

        #region Constructor

        /// <summary>
        /// Collects the ISO 3166 alpha-3 to alpha-2 codes of every region .NET knows.
        /// </summary>
        public TranslationProvider()
        {
            _twoLetterCodes = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture => new RegionInfo(culture.Name))
                .GroupBy(region => region.ThreeLetterISORegionName)
                .ToDictionary(group => group.Key, group => group.First().TwoLetterISORegionName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The name of the country (ISO 3166 alpha-3 code) in the culture's language, or null for an unknown code.
        /// </summary>
        public string GetCountryTranslatedName(string alpha3Code, CultureInfo culture)
        {
            if (!_twoLetterCodes.TryGetValue(alpha3Code, out var twoLetterCode))
            {
                return null;
            }
            return new RegionInfo($"{culture.TwoLetterISOLanguageName}-{twoLetterCode}").NativeName;
        }

        #endregion
    }
}
