using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using QuaraRia.Model;
using QuaraRia.Resx;

namespace QuaraRia.Common.Constants
{
    public static partial class Constants
    {
        #region Lists

        /// <summary>The background colour of each selectable temperature (7 to 30 degrees), cold to warm.</summary>
        public static readonly List<string> TemperatureColourList = new List<string>
        {
            "#2D6CDF", "#356ADA", "#3D67D6", "#4465D1", "#4C63CD", "#5460C8", "#5C5EC4", "#635CBF", "#6B59BA", "#7357B6", "#7B55B1", "#8352AD",
            "#8A50A8", "#924DA4", "#9A4B9F", "#A2499B", "#AA4696", "#B14491", "#B9428D", "#C13F88", "#C93D84", "#D03B7F", "#D8387B", "#E03676",
        };

        /// <summary>The countries (English names) whose users sign in with social accounts only.</summary>
        public static readonly List<string> COUNTRIES_WITH_SOCIAL_ONLY_LOGIN = new List<string> { "China", "Russia" };

        /// <summary>The screen reader's name of each schedule-period mode, by its number.</summary>
        public static Dictionary<short, string> ShortToModeText => new Dictionary<short, string>
        {
            { (short)ScheduleMode.Eco, ScreenReaderLanguageResources.EcoMode },
            { (short)ScheduleMode.Comfort, ScreenReaderLanguageResources.ConfortMode },
            { (short)ScheduleMode.Away, ScreenReaderLanguageResources.AwayMode },
            { (short)ScheduleMode.Off, ScreenReaderLanguageResources.OffMode },
        };

        /// <summary>The screen reader's name of each day of a schedule, by its number (0 is Monday).</summary>
        public static Dictionary<short, string> ShortToWeekDayText => new Dictionary<short, string>
        {
            { 0, ScreenReaderLanguageResources.Monday },
            { 1, ScreenReaderLanguageResources.Tuesday },
            { 2, ScreenReaderLanguageResources.Wednesday },
            { 3, ScreenReaderLanguageResources.Thursday },
            { 4, ScreenReaderLanguageResources.Friday },
            { 5, ScreenReaderLanguageResources.Saturday },
            { 6, ScreenReaderLanguageResources.Sunday },
        };

        #endregion

        #region Methods

        /// <summary>
        /// The address of the app link with the name (FAQUrl, HelpUrl, PrivacyLink ...) among those the API gave at
        /// start (cached under MobileAppUrlCache); null when there is none.
        /// </summary>
        public static async Task<string> GetUrl(string key)
        {
            // A missing or unreadable cache entry is caught and becomes an empty list. The lookup
            // then gives null instead of throwing. This lets callers go ahead when the API never
            // gave the app links.
            var urls = await BlobCache.UserAccount.GetObject<List<MobileAppUrl>>(CacheKeys.MobileAppUrlCache).Catch(Observable.Return(new List<MobileAppUrl>()));
            // Names are compared exactly, including case. When two links share a name, the first
            // in the cached order wins. A link whose URL is null also gives null.
            return urls?.FirstOrDefault(u => u.Name == key)?.URL;
        }

        #endregion
    }
}
