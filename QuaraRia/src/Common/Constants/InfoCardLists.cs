using System.Collections.Generic;
using QuaraRia.Model;
using QuaraRia.Resx;

namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// The info cards the InfoCardPage shows (navigation parameter "cardsList"), in the phone's language.
    /// </summary>
    public static class InfoCardLists
    {
        /// <summary>What the app does, shown before signing in.</summary>
        public static List<InfoCard> IntroCards => new List<InfoCard>
        {
            Card(LanguageResources.IntroCard1Title, LanguageResources.IntroCard1Detail),
            Card(LanguageResources.IntroCard2Title, LanguageResources.IntroCard2Detail),
            Card(LanguageResources.IntroCard3Title, LanguageResources.IntroCard3Detail),
            Card(LanguageResources.IntroCard4Title, LanguageResources.IntroCard4Detail),
        };

        /// <summary>The steps of adding a site.</summary>
        public static List<InfoCard> AddSiteInfoCards => new List<InfoCard>
        {
            Card(LanguageResources.AddSiteStep1Title, LanguageResources.AddSiteStep1Detail),
            Card(LanguageResources.AddSiteStep2Title, LanguageResources.AddSiteStep2Detail),
            Card(LanguageResources.AddSiteStep3Title, LanguageResources.AddSiteStep3Detail),
        };

        /// <summary>How to add a zone.</summary>
        public static List<InfoCard> AddZoneInfoCards => new List<InfoCard>
        {
            Card(LanguageResources.CreateAZone, LanguageResources.NameYourZoneInstructions),
        };

        /// <summary>The steps of adding an appliance to a zone.</summary>
        public static List<InfoCard> AddZoneApplianceInfoCards => new List<InfoCard>
        {
            Card(LanguageResources.AddZoneApplianceStep1Title, LanguageResources.AddZoneApplianceStep1Detail),
            Card(LanguageResources.AddZoneApplianceStep2Title, LanguageResources.AddZoneApplianceStep2Detail),
            Card(LanguageResources.AddZoneApplianceStep3Title, LanguageResources.AddZoneApplianceStep3Detail),
        };

        /// <summary>How to change an appliance's network.</summary>
        public static List<InfoCard> EditApplianceNetworkInfoCards => new List<InfoCard>
        {
            Card(LanguageResources.EditApplianceNetworkStep1Title, LanguageResources.EditApplianceNetworkStep1Detail),
        };

        /// <summary>What the advanced network settings are.</summary>
        public static List<InfoCard> HelpAdvancedLanInfoCards => new List<InfoCard>
        {
            Card(LanguageResources.AdvancedSettings, LanguageResources.AdvancedSettingsDetail),
        };

        /// <summary>
        /// Each property calls this afresh on every read. The titles and texts come from the
        /// resources at that moment, in the current culture, and each caller gets its own list.
        /// </summary>
        private static InfoCard Card(string title, string text) => new InfoCard { CardTitle = title, CardText = text };
    }
}
