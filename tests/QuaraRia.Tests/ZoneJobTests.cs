/*
 * Drives the app on a PhoneSession through screen lines such as "tap", "type", "swipe", "back",
 * "show" and "wait", against a fresh ApiServer per test, and checks both the screen text and the
 * zones the server returns. Most tests go through WithSite, which signs in, adds the site "Home"
 * and the named zones through the screen, then runs the test's steps. The Do and Until helpers
 * poll the phone until an expected text or condition appears, and Api reads server state directly
 * with the token from the phone's MSAL cache. Zones and AddAppliance build on Api, so they work
 * only after AddSite has signed in and created a site.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The zone jobs through the phone: modes, temperatures, the child lock, schedules and zones of a site that the
    /// user adds first through the screen.
    /// </summary>
    [Collection("Phone")]
    public class ZoneJobTests
    {
        [Fact]
        public void SiteWideModeSetsEveryZoneAndScheduleReturnsThemToTheirSchedule()
        {
            WithSite(phone =>
            {
                // AddAppliance ends once btnSiteModeEco is on screen, which this test taps next.
                AddAppliance(phone, "Kitchen");

                Do(phone, "tap btnSiteModeEco", "popup: DialogOverride");
                Do(phone, "tap btnConfirm", "row: Kitchen | 16°C | Eco");
                // Both zones are checked, so Bedroom, which has no appliance, must also take the
                // site-wide mode that the Eco step set.
                Assert.All(Zones(phone).AsArray(), z => Assert.Equal(8, (int)z["DirectZoneSetting"]["CurrentMode"]));

                // The schedule mode brings Kitchen back to its scheduled comfort row, and the
                // server's CurrentMode returns to 0 for every zone.
                Do(phone, "tap btnSiteModeSchedule", "row: Kitchen | 21°C | Comfort");
                Assert.All(Zones(phone).AsArray(), z => Assert.Equal(0, (int)z["DirectZoneSetting"]["CurrentMode"]));
            }, "Kitchen", "Bedroom");
        }

        [Fact]
        public void ZoneModeOverrideFromTheZoneTileAndFromTheZonePage()
        {
            WithSite(phone =>
            {
                AddAppliance(phone, "Kitchen");

                // First path: the mode label on the zone tile opens the mode switch, where Away is
                // chosen with an "Until date" duration.
                Do(phone, "tap lblZoneMode", "lblModeTitle: Switch mode");
                Do(phone, "tap btnAway", "btnConfirm");
                Do(phone, "tap btnDuration", "popup: CommonContextDialog");
                Do(phone, "tap Until date", "btnConfirm");
                Do(phone, "tap btnConfirm", "row: Kitchen | 7°C | Away");
                var setting = Zones(phone)[0]["DirectZoneSetting"];
                Assert.Equal(3, (int)setting["CurrentMode"]);
                // With the default end date left as it is, the override must end later than the
                // current UTC time.
                Assert.True((DateTime)setting["OverrideDateTo"] > DateTime.UtcNow);

                // Second path: the zone page's Eco button with a continuous override, after which
                // the page subtitle turns to the eco temperature.
                Do(phone, "tap Kitchen", "page: ZoneOverviewPage");
                Do(phone, "tap btnModeEco", "popup: DialogOverride");
                Do(phone, "tap btnConfirm", "lblOverrideUntil: Continuous");
                Assert.Contains("lblPageSubtitle: Select the eco temperature", phone.Screen);
                Assert.Equal(8, (int)Zones(phone)[0]["DirectZoneSetting"]["CurrentMode"]);
            }, "Kitchen");
        }

        [Fact]
        public void AnOverrideEndingInThePastIsRefused()
        {
            WithSite(phone =>
            {
                Do(phone, "tap Kitchen", "page: ZoneOverviewPage");
                Do(phone, "tap btnModeComfort", "popup: DialogOverride");
                Do(phone, "tap btnDuration", "popup: CommonContextDialog");
                Do(phone, "tap Until date", "btnConfirm");
                var picker = Do(phone, "tap lblSelectedDate", "picker #pckDialogDate: ");
                // Takes the text after "pckDialogDate: " (15 characters), keeps the first " |
                // "-separated entry and trims its brackets; a line ending in "pckDialogDate: [A] |
                // B" gives "A".
                var today = picker.Substring(picker.IndexOf("pckDialogDate: ") + 15).Split(" | ")[0].Trim('[', ']');
                Do(phone, "tap " + today, "[" + today + "]");
                Do(phone, "tap OK", "btnConfirm");
                Do(phone, "tap lblSelectedTime", "entDialogTime");
                // Midnight of that date has already passed, so confirming must show the error
                // about the end date.
                Do(phone, "type entDialogTime 00:00", "\"00:00\"");
                Do(phone, "tap OK", "lblSelectedTime: 00:00");
                Do(phone, "tap btnConfirm", "The end date must be in the future.");
                // The refused override leaves the zone's CurrentMode at 0, as before it.
                Assert.Equal(0, (int)Zones(phone)[0]["DirectZoneSetting"]["CurrentMode"]);
            }, "Kitchen");
        }

        [Fact]
        public void ComfortTemperatureOnTheZonePageAndEcoTemperatureInTheZoneSettings()
        {
            WithSite(phone =>
            {
                Do(phone, "tap Kitchen", "lblCurrentModeTemp: 21");
                var kitchen = Zones(phone)[0];
                // Changes the comfort temperature straight on the server, so the refresh step
                // proves the page reloads it from there.
                Api(phone, "DirectZones/UpdateZoneComfortTemperature", new JsonObject { ["SiteId"] = (string)kitchen["SiteId"], ["ZoneId"] = (string)kitchen["Id"], ["NewTemperature"] = 25 });
                Do(phone, "tap btnRefresh", "lblCurrentModeTemp: 25");
                Do(phone, "tap lblCurrentModeTemp", "btnSetTemperature");
                // Each tap raises the shown value by one degree: 25, 26, then 27, which is what
                // the server must hold afterwards.
                Do(phone, "tap btnIncreaseTemperature", "label: 26");
                Do(phone, "tap btnIncreaseTemperature", "label: 27");
                Do(phone, "tap btnSetTemperature", "lblCurrentModeTemp: 27");

                Do(phone, "tap btnZoneSettings", "page: ZoneSettingsPage");
                Do(phone, "tap btnEcoTemperature", "label: 16");
                // Each left swipe of the carousel moves the eco value up one: 16, 17, 18.
                Do(phone, "swipe carousel left", "label: 17");
                Do(phone, "swipe carousel left", "label: 18");
                Do(phone, "tap SET TEMPERATURE", "page: ZoneSettingsPage");
                var setting = Zones(phone)[0]["DirectZoneSetting"];
                Assert.Equal(27, (int)setting["ComfortTemp"]);
                Assert.Equal(18, (int)setting["EcoTemp"]);
            }, "Kitchen");
        }

        [Fact]
        public void ChildLockLocksTheZone()
        {
            WithSite(phone =>
            {
                Do(phone, "tap Kitchen", "switch #toggle_Lock: off");
                Do(phone, "tap toggle_Lock", "switch #toggle_Lock: on");
                // The switch turns on at once, but the lock reaches the server later, so the test
                // polls the server rather than the screen.
                Until(phone, () => (int)Zones(phone)[0]["DirectZoneSetting"]["LockStatus"] == 1, "the lock on the server");
            }, "Kitchen");
        }

        [Fact]
        public void AnotherScheduleForTheZone()
        {
            WithSite(phone =>
            {
                Do(phone, "tap Kitchen", "lblScheduleName: 24h comfort");
                Do(phone, "tap btnChangeSchedule", "row: 24h away");
                Do(phone, "tap 24h away", "lblScheduleName: 24h away");
                // The zone must now hold the schedule id that the server gives the "24h away"
                // schedule.
                Assert.Equal("d29c9a5c-2de5-42bb-b977-ad8418d6317b", (string)Zones(phone)[0]["DirectZoneSetting"]["ScheduleId"]);
            }, "Kitchen");
        }

        [Fact]
        public void AddingAZoneShowsItOnTheSiteOverview()
        {
            WithSite(phone =>
            {
                // Single fails unless exactly one zone exists; AddZone picked the "ic_sofa" icon,
                // which the server must store.
                var zone = Zones(phone).AsArray().Single();
                Assert.Equal("Kitchen", (string)zone["ZoneName"]);
                Assert.Equal(2, (int)zone["PredefinedZoneId"]);
                Assert.Equal("ic_sofa", (string)zone["Icon"]);
            }, "Kitchen");
        }

        [Fact]
        public void AZoneNeedsANameAndClosingAsksFirst()
        {
            WithSite(phone =>
            {
                OpenAddZone(phone);
                // With no name chosen, Next keeps the AddZone page open.
                Do(phone, "tap btnNext", "page: AddZone");
                Do(phone, "tap btnClose", "Are you sure you want to cancel?");
                // Confirming the cancel returns to an empty site, and the server has no zone
                // either.
                Do(phone, "tap YES", "label: NO ZONES");
                Assert.Empty(Zones(phone).AsArray());
            });
        }

        [Fact]
        public void RenamingAZoneGivesItAnotherPredefinedName()
        {
            WithSite(phone =>
            {
                Do(phone, "tap Kitchen", "page: ZoneOverviewPage");
                Do(phone, "tap btnZoneSettings", "page: ZoneSettingsPage");
                Do(phone, "tap btnRenameZone", "label: Rename zone");
                Do(phone, "tap pckZoneName", "popup: DialogSFPicker");
                Do(phone, "tap Office", "[Office]");
                Do(phone, "tap OK", "lblZoneName: Office");
                Do(phone, "tap btnNext", "page: ZoneSettingsPage");
                Assert.Contains("lblZoneName: Office", phone.Screen);
                // The server must hold the new name as well as the settings page.
                Assert.Equal("Office", (string)Zones(phone)[0]["ZoneName"]);
            }, "Kitchen");
        }

        [Fact]
        public void DeletingAZoneMovesItsAppliancesOrDeletesThem()
        {
            WithSite(phone =>
            {
                AddAppliance(phone, "Kitchen");

                // Kitchen holds the appliance, so deleting it asks where to move it; tapping
                // Bedroom moves it there.
                DeleteZone(phone, "Kitchen", "Move to another zone");
                Do(phone, "tap Bedroom", "The zone has been deleted and its products have been moved to Bedroom.");
                Do(phone, "tap DONE", "row: Bedroom");
                var zone = Zones(phone).AsArray().Single();
                Assert.Equal("Bedroom", (string)zone["DirectAppliances"][0]["ZoneName"]);

                // Deleting the last zone with "Delete the appliance" leaves the site empty; "show"
                // only reads the screen again.
                DeleteZone(phone, "Bedroom", "Delete the appliance");
                Do(phone, "show", "label: NO ZONES");
                Assert.Empty(Zones(phone).AsArray());
            }, "Kitchen", "Bedroom");
        }

        [Fact]
        public void RefusedCallsShowTheirErrors()
        {
            // The server is created outside a using block so it can be stopped in the middle of
            // the test while the phone keeps running.
            var server = new ApiServer();
            try
            {
                using (var phone = new PhoneSession())
                {
                    AddSite(phone);
                    AddZone(phone, "Kitchen");
                    Do(phone, "tap Kitchen", "page: ZoneOverviewPage");
                    server.Dispose();
                    // Setting it to null keeps the finally block from disposing it a second time;
                    // if a step fails before this, finally still stops it.
                    server = null;

                    // From here on each server call fails, and every screen step must show its own
                    // error message and come back to the page it started from.
                    Do(phone, "tap btnChangeSchedule", "row: 24h away");
                    Do(phone, "tap 24h away", "Could not change zone schedule");
                    Do(phone, "tap OK", "page: SelectSchedule");
                    Do(phone, "back", "page: ZoneOverviewPage");
                    Do(phone, "tap btnZoneSettings", "page: ZoneSettingsPage");
                    Do(phone, "tap btnEcoTemperature", "page: SetZoneTemperaturePage");
                    Do(phone, "tap SET TEMPERATURE", "Could not update temperature");
                    Do(phone, "tap OK", "page: SetZoneTemperaturePage");
                    Do(phone, "back", "page: ZoneSettingsPage");
                    Do(phone, "tap btnRenameZone", "label: Rename zone");
                    Do(phone, "tap pckZoneName", "popup: DialogSFPicker");
                    Do(phone, "tap Office", "[Office]");
                    Do(phone, "tap OK", "lblZoneName: Office");
                    Do(phone, "tap btnNext", "Could not rename zone");
                    Do(phone, "tap OK", "page: AddZone");
                    Do(phone, "tap btnClose", "Are you sure you want to cancel?");
                    Do(phone, "tap YES", "page: ZoneSettingsPage");
                    Do(phone, "tap btnDeleteZone", "Are you sure you want to delete this zone?");
                    Do(phone, "tap Delete zone", "Could not delete zone");
                    Do(phone, "tap OK", "page: ZoneSettingsPage");
                    Do(phone, "back", "page: ZoneOverviewPage");
                    Do(phone, "back", "page: SitesPageNew");
                    OpenAddZone(phone);
                    Do(phone, "tap pckZoneName", "popup: DialogSFPicker");
                    Do(phone, "tap Bedroom", "[Bedroom]");
                    Do(phone, "tap OK", "lblZoneName: Bedroom");
                    Do(phone, "tap btnNext", "Could not add zone");
                }
            }
            finally
            {
                server?.Dispose();
            }
        }

        #region Helpers

        /// <summary>
        /// Sends a screen line and waits until the screen shows one of the expected texts (a slow step may answer
        /// early).
        /// </summary>
        private static string Do(PhoneSession phone, string line, params string[] expected)
        {
            phone.Send(line);
            // At least one expected text is needed: with none, Any is always false and the step
            // fails after the full wait.
            Until(phone, () => expected.Any(phone.Screen.Contains), "\"" + string.Join("\" or \"", expected) + "\" after \"" + line + "\"");
            // Returns the whole screen so callers can check which of several expected texts
            // appeared or read values from it.
            return phone.Screen;
        }

        /// <summary>
        /// Lets the phone run until the condition holds (a screen, or what a step sent in the background reaching the
        /// server), for at most 20 s.
        /// </summary>
        private static void Until(PhoneSession phone, Func<bool> done, string what)
        {
            // The condition is checked before each half-second wait, so a condition already met
            // costs no wait; 40 waits of 0.5 s give the 20 s limit.
            for (var waited = 0; !done() && waited < 40; waited++)
            {
                phone.Send("wait 0.5");
            }
            // Checks once more after the last wait; on failure the message carries the phone's
            // log.
            Assert.True(done(), "Waited in vain for " + what + ":\n" + phone.Log);
        }

        /// <summary>
        /// Runs a job on a fresh server and phone, the user signed in, with the site "Home" and the zones given added
        /// through the screen.
        /// </summary>
        private static void WithSite(Action<PhoneSession> job, params string[] zones)
        {
            // The server is disposed after the phone, because using blocks close in reverse order.
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                AddSite(phone);
                // Zones are added in the order given, so Zones(phone)[0] in the tests is the first
                // name passed.
                foreach (var zone in zones)
                {
                    AddZone(phone, zone);
                }
                job(phone);
            }
        }

        /// <summary>
        /// Signs in and adds the site "Home" through the screen, ending on its overview.
        /// </summary>
        private static void AddSite(PhoneSession phone)
        {
            // Sign-in goes through the country picker and the terms before the site list appears.
            Do(phone, "tap Sign in", "popup: DialogCountryPicker");
            Do(phone, "tap OK", "I agree");
            Do(phone, "tap I agree", "page: SitesPageNew");
            Do(phone, "tap btnAddSite", "popup: InfoCardPage");
            Do(phone, "tap SKIP", "page: AddEditSite");
            Do(phone, "type txtSiteName Home", "\"Home\"");
            Do(phone, "tap Create site", "page: AddSiteSuccess");
            Do(phone, "tap DONE", "lblSiteName: Home");
        }

        /// <summary>
        /// Adds a zone with a predefined name from the site overview, back on the overview.
        /// </summary>
        private static void AddZone(PhoneSession phone, string name)
        {
            OpenAddZone(phone);
            Do(phone, "tap pckZoneName", "popup: DialogSFPicker");
            Do(phone, "tap " + name, "[" + name + "]");
            Do(phone, "tap OK", "lblZoneName: " + name);
            // Each zone gets the "ic_sofa" icon, which AddingAZoneShowsItOnTheSiteOverview checks
            // on the server.
            Do(phone, "tap ic_sofa", "page: AddZone");
            Do(phone, "tap btnNext", "page: AddZoneSuccess");
            Do(phone, "tap DONE", "row: " + name);
        }

        /// <summary>
        /// From the site overview to the AddZone page (past its info cards on the first visit).
        /// </summary>
        private static void OpenAddZone(PhoneSession phone)
        {
            Do(phone, "tap btnAddZoneOrProduct", "page: AddZoneAppliance");
            // Either the zone name picker or an info card may appear; Do returns as soon as one
            // shows, and the card must be closed with DONE first.
            if (Do(phone, "tap Zone", "Zone name picker", "InfoCardPage").Contains("InfoCardPage"))
            {
                Do(phone, "tap DONE", "Zone name picker");
            }
        }

        /// <summary>
        /// Deletes the zone from its settings page and answers the question about its appliances, if asked.
        /// </summary>
        private static void DeleteZone(PhoneSession phone, string zone, string answer)
        {
            Do(phone, "tap " + zone, "page: ZoneOverviewPage");
            Do(phone, "tap btnZoneSettings", "page: ZoneSettingsPage");
            Do(phone, "tap btnDeleteZone", "Are you sure you want to delete this zone?");
            // The expected text is the answer itself, so a zone without appliances, where no
            // question appears, would make this step fail.
            Do(phone, "tap Delete zone", answer);
            // Sent without waiting; the caller's next Do waits for the screen that follows the
            // answer.
            phone.Send("tap " + answer);
        }

        /// <summary>
        /// Puts the world's first appliance into the zone with the API call that adding an appliance ends with
        /// (AddAppliance); back from another tab, the site overview loads the zones again.
        /// </summary>
        private static void AddAppliance(PhoneSession phone, string zone)
        {
            // First throws when the site has no zone of that name, so the zone must be added
            // beforehand.
            var found = Zones(phone).AsArray().First(z => (string)z["ZoneName"] == zone);
            // Always the first appliance of the current world settings, with its id and pin as the
            // server expects them.
            var appliance = World.WorldSettings.Current.Appliances[0];
            Api(phone, "DirectAppliance/AddAppliance", new JsonObject
            {
                ["Id"] = appliance.Id,
                ["SecurityCode"] = appliance.Pin,
                ["SiteId"] = (string)found["SiteId"],
                ["ZoneId"] = (string)found["Id"],
                ["ApplianceFriendlyName"] = "Heat pump",
            });
            // Switching to the schedules tab and back makes the site overview load its zones
            // again, so the new appliance and the site mode buttons show.
            Do(phone, "tap SchedulesList", "tabs: SitesPageNew | [SchedulesList]");
            Do(phone, "tap SitesPageNew", "btnSiteModeEco");
        }

        /// <summary>
        /// The zones of the user's first site, as the server holds them.
        /// </summary>
        private static JsonNode Zones(PhoneSession phone)
        {
            // Two calls: the user's sites first, then the zones of the first site, which must
            // exist, so AddSite has to run before this.
            return Api(phone, "DirectZones/GetZonesAndAppliancesForSiteId?SiteId=" + (string)Api(phone, "DirectSite/GetUserSites")[0]["Id"]);
        }

        /// <summary>
        /// Calls the server's API as the app does, with the access token the phone's MSAL cache holds.
        /// </summary>
        private static JsonNode Api(PhoneSession phone, string path, JsonNode body = null)
        {
            // The cache is read again on each call, so the token is whatever the phone holds at
            // that moment.
            var cache = JsonNode.Parse(File.ReadAllText(Path.Combine(phone.AppData, "msal.cache")));
            using (var client = new HttpClient())
            {
                // Uses the secret of the first access token entry in the cache.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)cache["AccessToken"].AsObject().First().Value["secret"]);
                var url = "http://127.0.0.1:5080/api/" + path;
                // A null body means GET; otherwise the body goes as JSON in a POST. Both block on
                // Result.
                var response = body == null ? client.GetAsync(url).Result : client.PostAsync(url, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result;
                // A status outside the success range throws here and fails the test.
                var text = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
                // An empty response body gives null rather than a parse error.
                return text.Length == 0 ? null : JsonNode.Parse(text);
            }
        }

        #endregion
    }
}
