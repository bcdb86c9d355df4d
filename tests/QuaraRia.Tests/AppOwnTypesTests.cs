/*
 * Calls the app's helpers directly, with no phone or server. It covers the translate markup
 * extensions, the enum numbers the mode converters depend on, the converters themselves fed with
 * zones built by Zone, and the Authentication cache on Akavache's BlobCache. The static
 * constructor sets the app-data variable before any test runs. Each cache test first invalidates
 * the key it reads, so it does not depend on what an earlier test stored.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Resources;
using System.Threading.Tasks;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Converters;
using QuaraRia.Common.Utils;
using QuaraRia.Helpers;
using QuaraRia.Model;
using Xamarin.Forms.Xaml;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The rules the app's own helpers carry: texts looked up by key, the mode numbers the override converters
    /// compare with the API's, and the user and country kept in the user-account cache.
    /// </summary>
    public class AppOwnTypesTests
    {
        /// <summary>
        /// Runs once, before the class is first used. It sets QUARARIA_APPDATA to a new, empty,
        /// randomly named temp directory; the variable is process-wide, so it holds for everything
        /// that runs in the process afterwards.
        /// </summary>
        static AppOwnTypesTests()
        {
            Environment.SetEnvironmentVariable("QUARARIA_APPDATA", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
        }

        #region Translation

        /// <summary>
        /// Calls ProvideValue through the interface, which also reaches an explicit implementation,
        /// and passes a null service provider.
        /// </summary>
        private static object Translate(IMarkupExtension extension) => extension.ProvideValue(null);

        /// <summary>
        /// Each row names a resource set in the app's assembly and a key it contains. The expected
        /// text is read from that set with ResourceManager.
        /// </summary>
        [Theory]
        [InlineData("QuaraRia.Resx.LanguageResources", "SignOutTitle", false)]
        [InlineData("QuaraRia.Resx.ScreenReaderLanguageResources", "DoubleTapToSelect", true)]
        public void KeysGiveTheirTextAndUnknownKeysThemselves(string resources, string key, bool screenReader)
        {
            // Code-built pages: (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null)
            var text = new ResourceManager(resources, typeof(TranslateExtension).Assembly).GetString(key);
            // The local function chooses the screen-reader extension or the plain one from the
            // row's flag.
            IMarkupExtension Extension(string k) => screenReader ? new TranslateScreenReaderExtension { Text = k } : new TranslateExtension { Text = k };

            // The key must have text of its own that differs from the key. Otherwise the next
            // check could pass just by echoing the key.
            Assert.False(string.IsNullOrEmpty(text));
            Assert.NotEqual(key, text);
            Assert.Equal(text, Translate(Extension(key)));
            // A key missing from the resources comes back unchanged, as the text itself.
            Assert.Equal("NoSuchKey", Translate(Extension("NoSuchKey")));
        }

        #endregion

        #region Mode numbers

        /// <summary>
        /// Both sides are cast to int because the converters compare numbers across the two enums,
        /// not names.
        /// </summary>
        [Fact]
        public void ZoneOverrideModesAreTheApisZoneModeNumbers()
        {
            // The converters compare DirectZoneSetting.CurrentMode (ApplianceMode numbers) with ZoneOverrideMode.
            Assert.Equal((int)ApplianceMode.Timer, (int)OverrideModeEnumHelper.ZoneOverrideMode.Schedule);
            // Each family follows the same pattern: Now becomes Locational, Constant becomes
            // UserIndefinite and Timed becomes UserTimed, for Away, Comfort and Eco alike.
            Assert.Equal((int)ApplianceMode.AwayNow, (int)OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational);
            Assert.Equal((int)ApplianceMode.AwayConstant, (int)OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite);
            Assert.Equal((int)ApplianceMode.AwayTimed, (int)OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed);
            Assert.Equal((int)ApplianceMode.ComfortNow, (int)OverrideModeEnumHelper.ZoneOverrideMode.ComfortLocational);
            Assert.Equal((int)ApplianceMode.ComfortConstant, (int)OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserIndefinite);
            Assert.Equal((int)ApplianceMode.ComfortTimed, (int)OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserTimed);
            Assert.Equal((int)ApplianceMode.EcoNow, (int)OverrideModeEnumHelper.ZoneOverrideMode.EcoLocational);
            Assert.Equal((int)ApplianceMode.EcoConstant, (int)OverrideModeEnumHelper.ZoneOverrideMode.EcoUserIndefinite);
            Assert.Equal((int)ApplianceMode.EcoTimed, (int)OverrideModeEnumHelper.ZoneOverrideMode.EcoUserTimed);
        }

        [Fact]
        public void ScheduledPeriodModesAreTheScheduleModesTheirTextsName()
        {
            // ZoneModeToVoiceConverter: SwitchedOffBySchedule is read as Away, UserAway as Eco, DayAndNight as Comfort,
            // OfficeUse as switched off.
            Assert.Equal((int)ScheduleMode.Away, (int)OverrideModeEnumHelper.ScheduledPeriodMode.SwitchedOffBySchedule);
            Assert.Equal((int)ScheduleMode.Eco, (int)OverrideModeEnumHelper.ScheduledPeriodMode.UserAwayScheduleActiveWindow);
            Assert.Equal((int)ScheduleMode.Comfort, (int)OverrideModeEnumHelper.ScheduledPeriodMode.DayAndNightScheduleActiveWindow);
            Assert.Equal((int)ScheduleMode.Off, (int)OverrideModeEnumHelper.ScheduledPeriodMode.OfficeUseScheduleActiveWindow);
            // The holiday-away override also has the same number as the Away dialog button.
            Assert.Equal((int)DialogButtonType.Away, (int)OverrideModeEnumHelper.ZoneHolidayAwayOverrideMode.Away);
            // The mode text table, keyed by the Eco schedule number, gives the same text as the
            // screen-reader key EcoMode.
            Assert.Equal(Constants.ShortToModeText[(short)ScheduleMode.Eco], ScreenReader("EcoMode"));
        }

        /// <summary>
        /// Builds a zone with the given override mode and a schedule of seven periods, one for each
        /// DayOfWeek value from 0 to 6. Each period has StartTime 0 and periodMode, so every day's
        /// schedule holds that mode.
        /// </summary>
        private static DirectZoneSetting Zone(ApplianceMode mode, ScheduleMode periodMode)
        {
            var schedule = new DirectSchedule();
            for (short day = 0; day < 7; day++)
            {
                schedule.DirectSchedulePeriods.Add(new DirectSchedulePeriod { DayOfWeek = day, StartTime = 0, Mode = (short)periodMode });
            }
            return new DirectZoneSetting { CurrentMode = (short)mode, DirectSchedule = schedule };
        }

        /// <summary>
        /// Expected values are looked up through the same extension the converters use, so the
        /// tests do not depend on the wording of the texts.
        /// </summary>
        private static object ScreenReader(string key) => new TranslateScreenReaderExtension { Text = key }.ProvideValue(null);

        [Fact]
        public void AZonesModeIsReadFromItsOverrideOrElseItsSchedulePeriod()
        {
            var voice = new ZoneModeToVoiceConverter();

            // A timed eco override wins over a comfort schedule, giving EcoMode. An AwayNow
            // override likewise gives AwayMode.
            Assert.Equal(ScreenReader("EcoMode"), voice.Convert(Zone(ApplianceMode.EcoTimed, ScheduleMode.Comfort), typeof(string), null, null));
            Assert.Equal(ScreenReader("AwayMode"), voice.Convert(Zone(ApplianceMode.AwayNow, ScheduleMode.Comfort), typeof(string), null, null));
            // Timer means "follow the schedule", so the period's mode decides: Comfort gives the
            // key ConfortMode (spelled as it stands), and Away gives AwayMode.
            Assert.Equal(ScreenReader("ConfortMode"), voice.Convert(Zone(ApplianceMode.Timer, ScheduleMode.Comfort), typeof(string), null, null));
            Assert.Equal(ScreenReader("AwayMode"), voice.Convert(Zone(ApplianceMode.Timer, ScheduleMode.Away), typeof(string), null, null));
            // A constant comfort override shows the temperature even when the schedule is Off.
            // Timer with an Away schedule hides it.
            Assert.Equal(true, new ZoneModeToTempVisibilityConverter().Convert(Zone(ApplianceMode.ComfortConstant, ScheduleMode.Off), typeof(bool), null, null));
            Assert.Equal(false, new ZoneModeToTempVisibilityConverter().Convert(Zone(ApplianceMode.Timer, ScheduleMode.Away), typeof(bool), null, null));
        }

        [Fact]
        public void TheOverrideDialogMarksTheButtonOfTheModeInForce()
        {
            // Buttons by index: 0 schedule, 1 eco, 2 comfort, 3 away.
            var icon = new ZoneOverrideModeToIconConverter();
            var help = new ZoneOverrideModeToHelpTextConverter();
            // Comfort is forced until a date over an Eco schedule, so the comfort button is the
            // one in force and eco is only the schedule's mode.
            var comfortUntilDate = Zone(ApplianceMode.ComfortTimed, ScheduleMode.Eco);

            // The converter parameter is the button index. Button 2, the comfort button, gets the
            // solid icon because comfort is the mode in force.
            Assert.Equal("ic_comfort_solid", icon.Convert(comfortUntilDate, typeof(string), 2, null));
            // The eco button, which matches the schedule's period but not the override in force,
            // gets the semi icon.
            Assert.Equal("ic_eco_semi", icon.Convert(comfortUntilDate, typeof(string), 1, null));
            // With Timer no override is in force, so the schedule button, index 0, is the solid
            // one.
            Assert.Equal("ic_schedule_solid", icon.Convert(Zone(ApplianceMode.Timer, ScheduleMode.Eco), typeof(string), 0, null));
            // The help text says "currently active" for the button in force. Any other button,
            // here away, invites a double tap to activate it.
            Assert.Equal(ScreenReader("CurrentlyActive"), help.Convert(comfortUntilDate, typeof(string), 2, null));
            Assert.Equal(ScreenReader("DoubleTapToActivate"), help.Convert(comfortUntilDate, typeof(string), 3, null));
            // The site converter takes the override mode as an int, not a zone.
            Assert.Equal("ic_schedule_white", new SiteOverrideModeToIconConverter().Convert((int)OverrideModeEnumHelper.SiteOverrideMode.Schedule, typeof(string), 0, null));
        }

        #endregion

        #region Authentication cache

        [Fact]
        public async Task WithNobodySignedInTheCachedUserIsEmptyThenTheStoredOne()
        {
            // Invalidating the key clears whatever an earlier run left, so the first read finds no
            // stored user.
            await BlobCache.UserAccount.Invalidate(CacheKeys.CurrentUser);

            // With no stored user the cache still gives a User object, not null, but with an empty
            // Id.
            var nobody = await Authentication.GetUserFromCache();

            Assert.NotNull(nobody);
            Assert.True(string.IsNullOrEmpty(nobody.Id));

            // A user written with UpdateUserInCache reads back with the same fields.
            await Authentication.UpdateUserInCache(new User { Id = "u1", FirstName = "Alex", AgreedToLogging = true });
            var user = await Authentication.GetUserFromCache();

            Assert.Equal("u1", user.Id);
            Assert.Equal("Alex", user.FirstName);
            Assert.True(user.AgreedToLogging);
        }

        [Fact]
        public async Task TheChosenCountryDecidesSocialOnlySignIn()
        {
            // Clears the stored country first, so the first reads below see none.
            await BlobCache.UserAccount.Invalidate(CacheKeys.UserCountry);

            // With no stored country the name is empty and sign-in is not social-only.
            Assert.True(string.IsNullOrEmpty((await Authentication.GetUserCountryFromCache()).Name));
            Assert.False(await Authentication.IsUserCountrySocialOnlyLogin());

            await Authentication.UpdateUserCountryInCache(new CountryListItem { Name = "United Kingdom", DisplayName = "United Kingdom", Code = "en-GB" });

            Assert.Equal("United Kingdom", (await Authentication.GetUserCountryFromCache()).Name);
            // United Kingdom is stored but does not make sign-in social-only.
            Assert.False(await Authentication.IsUserCountrySocialOnlyLogin());

            // The first country in the social-only list is stored with only its Name set, which is
            // enough for the check to become true.
            await Authentication.UpdateUserCountryInCache(new CountryListItem { Name = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN[0] });

            Assert.True(await Authentication.IsUserCountrySocialOnlyLogin());
        }

        #endregion
    }
}
