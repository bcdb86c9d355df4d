using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The schedule jobs, through the phone: browse, create, edit, apply, copy and delete schedules (of a site added
    /// first).
    /// </summary>
    [Collection("Phone")]
    public class ScheduleJobTests
    {
        #region Jobs

        [Fact]
        public void TheSchedulesTabShowsTheDefaultsFirstThenEachSitesSchedulesAndOpensOne()
        {
            // The server comes first because its constructor waits until 5080 answers, so it is up
            // when the app starts; disposal runs in reverse, closing the phone before the server
            // is killed.
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                var screen = Start(phone);
                // The expected text is one multi-line substring, so both the row order and the
                // adjacency of the rows are checked, not only their presence.
                Assert.Contains("row: Default schedules\nrow: 24h away | Default away schedule\nrow: 24h comfort | Default comfort schedule\nrow: 24h off | Default off schedule", screen);

                AddSchedule(phone, "Work days", "Office hours");
                phone.Send("tap Save");
                // Save returns to the list; the refresh is tapped before asserting so the list is
                // read after the save.
                screen = phone.Send("tap pullToRefresh");
                // After the three defaults comes a header row for the site "Home", then its
                // schedule as name | description.
                Assert.Contains("row: 24h off | Default off schedule\nrow: Home\nrow: Work days | Office hours", screen);

                screen = phone.Send("tap 24h comfort");
                Assert.Contains("label #lblScheduleName: 24h comfort", screen);
                Assert.Contains("row: 00:00 | Comfort", screen);
                // A default schedule opens read-only: no add-period control appears.
                Assert.DoesNotContain("Add period", screen);
                // This overload passes only if the predicate is false for every word, so none of
                // the four editing controls may appear.
                Assert.DoesNotContain(new[] { "Copy day", "Import", "Reset day", "Save" }, screen.Contains);
            }
        }

        [Fact]
        public void ANewScheduleCopiesThePlanItIsGivenAndTheServerKeepsIt()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                phone.Send("tap Add schedule");
                phone.Send("tap Home");
                phone.Send("tap Copy plan from None");
                // The picker offers [None] plus the three defaults; choosing 24h away makes the
                // new schedule start as 00:00 Away instead of the Comfort plan that AddSchedule's
                // path produces.
                Assert.Contains("picker #picker: [None] | 24h away | 24h comfort | 24h off", phone.Screen);
                phone.Send("tap 24h away");
                phone.Send("tap OK");
                phone.Send("type Enter a schedule name Work days");
                phone.Send("type Additional description Office hours");
                var screen = phone.Send("tap Create schedule");
                Assert.Contains("label #lblScheduleName: Work days", screen);
                Assert.Contains("row: 00:00 | Away", screen);

                phone.Send("tap Save");
                // Saving, refreshing and reopening checks that the description and the copied
                // period came back after the save.
                phone.Send("tap pullToRefresh");
                screen = phone.Send("tap Work days");
                Assert.Contains("label #lblScheduleDescription: Office hours", screen);
                Assert.Contains("row: 00:00 | Away", screen);
            }
        }

        [Fact]
        public void EditingAScheduleAddsChangesCopiesImportsResetsAndDeletesPeriodsAndSavesThem()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                AddSchedule(phone, "Work days", "Office hours");
                AddPeriod(phone, "btnComfort", "07:30");
                // The duration shown runs to midnight: 24h minus 07:30 gives 16h 30m.
                Assert.Contains("row: 00:00 | Comfort\nrow: 07:30 | Comfort | 16h 30m", phone.Screen);

                // Tapping the period's row reopens it; the mode becomes Eco and the start 08:00,
                // so the duration shrinks to 24h minus 8h, 16h.
                phone.Send("tap 07:30");
                phone.Send("tap btnEco");
                phone.Send("tap lblSelectedTime");
                phone.Send("type entDialogTime 08:00");
                phone.Send("tap OK");
                var screen = phone.Send("tap Confirm period");
                Assert.Contains("row: 00:00 | Comfort\nrow: 08:00 | Eco | 16h", screen);

                // The edited Monday plan is copied to Tuesday, then the TUE tab is opened to see
                // the copy.
                phone.Send("tap Copy day");
                phone.Send("tap Tuesday");
                phone.Send("tap Copy plan");
                screen = phone.Send("tap TUE");
                Assert.Contains("row: 08:00 | Eco", screen);
                // Deleting the copied period on Tuesday leaves no 08:00 row on that day.
                screen = phone.Send("tap Delete period");
                Assert.DoesNotContain("08:00", screen);

                phone.Send("tap Import");
                // Importing 24h away replaces Tuesday's periods with its single 00:00 Away period.
                screen = phone.Send("tap 24h away");
                Assert.Contains("row: 00:00 | Away", screen);
                // The first Reset day only asks for confirmation; the second tap, in the dialog,
                // resets Tuesday.
                Assert.Contains("Are you sure you want to reset the schedule for Tuesday?", phone.Send("tap Reset day"));
                screen = phone.Send("tap Reset day");
                // After a reset the day has only the 00:00 Comfort period, followed directly by
                // the add-period control.
                Assert.Contains("row: 00:00 | Comfort\nlabel #btnAddPeriod", screen);

                screen = phone.Send("tap Weekly summary");
                // The summary shows one row per period: Monday two (00:00 and 08:00), Tuesday one
                // after its reset.
                Assert.Contains("label #lblTitle: Work days\nlabel: MON\nrow\nrow\nlabel: TUE\nrow\nlabel: WED", screen);
                phone.Send("tap Close");

                // Leaving with unsaved edits raises a prompt, and Save changes saves on the way
                // out.
                Assert.Contains("Unsaved changes", phone.Send("tap btnBack"));
                phone.Send("tap Save changes");
                phone.Send("tap pullToRefresh");
                screen = phone.Send("tap Work days");
                // After the refresh, Monday keeps its edit and Tuesday its reset, so both days
                // reached the server.
                Assert.Contains("row: 00:00 | Comfort\nrow: 08:00 | Eco | 16h", screen);
                screen = phone.Send("tap TUE");
                Assert.Contains("row: 00:00 | Comfort\nlabel #btnAddPeriod", screen);
            }
        }

        [Fact]
        public void AScheduleSetForAZoneIsTheZonesScheduleOnTheServer()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                AddZone(phone, "Kitchen");
                // AddZone ends on the Sites tab, and AddSchedule starts from the Schedules tab, so
                // the tab is reopened in between.
                phone.Send("tap SchedulesList");
                AddSchedule(phone, "Work days", "Office hours");
                phone.Send("tap Save");
                phone.Send("tap pullToRefresh");
                // This form of the tap, unlike the plain name used elsewhere to open the periods,
                // leads to the screen offering Set schedule for zones, Copy schedule to and Delete
                // schedule.
                phone.Send("tap Work days in row Work days");
                phone.Send("tap Set schedule for zones");
                phone.Send("tap Kitchen");
                var screen = phone.Send("tap Save");
                Assert.Contains("label: 'Work days' has been applied to Kitchen.", screen);

                // The user's first site is the only one added; its first zone is Kitchen, the only
                // zone added, whose schedule must now be Work days.
                var site = ServerGet(phone, "DirectSite/GetUserSites")[0].GetProperty("Id").GetString();
                var zone = ServerGet(phone, "DirectZones/GetZonesAndAppliancesForSiteId?SiteId=" + site)[0];
                Assert.Equal("Work days", zone.GetProperty("DirectZoneSetting").GetProperty("DirectSchedule").GetProperty("ScheduleName").GetString());
            }
        }

        [Fact]
        public void CopyingAScheduleOverAnotherGivesItTheSamePeriods()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                AddSchedule(phone, "Work days", "Office hours");
                // Only Work days gets the 07:30 period; Weekend keeps the 24h Comfort plan, so
                // finding 07:30 in Weekend later proves the copy.
                AddPeriod(phone, "btnComfort", "07:30");
                phone.Send("tap Save");
                AddSchedule(phone, "Weekend", "Lie in");
                phone.Send("tap Save");
                phone.Send("tap pullToRefresh");
                phone.Send("tap Work days in row Work days");
                phone.Send("tap Copy schedule to");
                phone.Send("tap Weekend");
                var screen = phone.Send("tap Save");
                // Save only asks for confirmation before overwriting; YES performs the copy.
                Assert.Contains("This will overwrite the selected schedules with Work days.", screen);
                screen = phone.Send("tap YES");
                Assert.Contains("label: 'Work days' has been copied to Weekend.", screen);

                phone.Send("tap DONE");
                phone.Send("tap pullToRefresh");
                screen = phone.Send("tap Weekend");
                Assert.Contains("row: 00:00 | Comfort\nrow: 07:30 | Comfort | 16h 30m", screen);
            }
        }

        [Fact]
        public void ADeletedScheduleLeavesTheListAndTheServer()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                AddSchedule(phone, "Work days", "Office hours");
                phone.Send("tap Save");
                phone.Send("tap pullToRefresh");
                phone.Send("tap Work days in row Work days");
                var screen = phone.Send("tap Delete schedule");
                Assert.Contains("Are you sure you want to delete this schedule?", screen);
                screen = phone.Send("tap YES, DELETE");
                // Back on the list, the deleted schedule's row no longer follows the defaults.
                Assert.Contains("row: 24h off | Default off schedule\nlabel: LOCAL", screen);
                screen = phone.Send("tap pullToRefresh");
                Assert.DoesNotContain("Work days", screen);
            }
        }

        #endregion

        #region Error paths

        [Fact]
        public void ANewScheduleNeedsANameADescriptionAndANameNewToItsSite()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                AddSchedule(phone, "Work days", "Office hours");
                phone.Send("tap Save");
                phone.Send("tap Add schedule");
                phone.Send("tap Home");
                // An empty name keeps the page open.
                var screen = phone.Send("tap Create schedule");
                Assert.StartsWith("page: AddSchedule", screen);
                // The name has surrounding spaces and a different case; without a description it
                // is still refused, and no saving step starts.
                phone.Send("type Enter a schedule name  work days ");
                screen = phone.Send("tap Create schedule");
                Assert.StartsWith("page: AddSchedule", screen);
                Assert.DoesNotContain("Saving", screen);

                // With a description added, the test expects " work days " to count as the
                // existing "Work days" of the same site and be refused.
                phone.Send("type Additional description Again");
                screen = phone.Send("tap Create schedule");
                Assert.Contains("label #lblDialogTitle: Name already in use", screen);
                Assert.DoesNotContain("Saving", screen);
            }
        }

        [Fact]
        public void APeriodKeepsTheFirstStartAtMidnightAndNoTwoStartTogetherAndADefaultScheduleIsNotSaved()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Start(phone);
                AddSchedule(phone, "Work days", "Office hours");
                // The 00:00 period's start time cannot be changed; the dialog refuses it.
                phone.Send("tap 00:00");
                var screen = phone.Send("tap lblSelectedTime");
                Assert.Contains("label #lblDialogTitle: Cannot change start time", screen);
                phone.Send("tap OK");
                phone.Send("tap Cancel");

                // A new period confirmed without choosing a time is refused because its start time
                // is already taken.
                phone.Send("tap Add period");
                screen = phone.Send("tap Confirm period");
                Assert.Contains("label #lblDialogTitle: Start time already used", screen);
                phone.Send("tap OK");
                phone.Send("tap Cancel");

                // Opening a default schedule shows no Save, and the session answers a tap that
                // matches nothing with a "?" line instead of failing.
                phone.Send("tap Save");
                phone.Send("tap 24h comfort");
                screen = phone.Send("tap Save");
                Assert.Contains("? nothing on the screen is Save", screen);
            }
        }

        [Fact]
        public void WhenTheServerIsGoneEachScheduleChangeShowsItsError()
        {
            // Here the phone outlives the server: the inner using kills the server after setup, so
            // every later change fails to reach it.
            using (var phone = new PhoneSession())
            {
                using (new ApiServer())
                {
                    Start(phone);
                    AddZone(phone, "Kitchen");
                    phone.Send("tap SchedulesList");
                    AddSchedule(phone, "Work days", "Office hours");
                    phone.Send("tap Save");
                    AddSchedule(phone, "Weekend", "Lie in");
                    phone.Send("tap Save");
                    phone.Send("tap pullToRefresh");
                }

                phone.Send("tap Add schedule");
                phone.Send("tap Home");
                phone.Send("type Enter a schedule name Holidays");
                phone.Send("type Additional description Away");
                // The add fails with an error dialog; the two backs then return to the list that
                // the next step taps in.
                Assert.Contains("Could not add schedule", phone.Send("tap Create schedule"));
                phone.Send("tap OK");
                phone.Send("back");
                phone.Send("back");

                phone.Send("tap Work days in row Work days");
                phone.Send("tap Set schedule for zones");
                // Save with no zone chosen stays on the zone picker without a server call.
                Assert.StartsWith("page: SelectZoneMulti", phone.Send("tap Save"));
                phone.Send("tap Kitchen");
                Assert.Contains("Could not change zone schedule", phone.Send("tap Save"));
                phone.Send("tap OK");
                phone.Send("back");

                phone.Send("tap Work days in row Work days");
                phone.Send("tap Copy schedule to");
                phone.Send("tap Weekend");
                phone.Send("tap Save");
                // The copy error only appears after the YES confirmation.
                Assert.Contains("Could not copy schedule", phone.Send("tap YES"));
                phone.Send("tap OK");
                phone.Send("back");

                phone.Send("tap Work days in row Work days");
                phone.Send("tap Delete schedule");
                Assert.Contains("Could not delete schedule", phone.Send("tap YES, DELETE"));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Signs in, adds the site "Home" through its screen and opens the Schedules tab.
        /// </summary>
        private static string Start(PhoneSession phone)
        {
            // SignIn ends on the Sites tab, where the site "Home" is created; AddSchedule later
            // picks that site by this name.
            phone.SignIn();
            phone.Send("tap btnAddSite");
            phone.Send("tap SKIP");
            phone.Send("type txtSiteName Home");
            phone.Send("tap Create site");
            phone.Send("tap DONE");
            return phone.Send("tap SchedulesList");
        }

        /// <summary>
        /// Adds a zone of the given predefined name to the site shown on the Sites tab.
        /// </summary>
        private static void AddZone(PhoneSession phone, string name)
        {
            // The Sites tab is opened first; the zone name must be one the pckZoneName picker
            // offers.
            phone.Send("tap SitesPageNew");
            phone.Send("tap Add zone or heater");
            phone.Send("tap Zone");
            phone.Send("tap DONE");
            phone.Send("tap pckZoneName");
            phone.Send("tap " + name);
            phone.Send("tap OK");
            phone.Send("tap btnNext");
            phone.Send("tap DONE");
        }

        /// <summary>
        /// From the Schedules tab, creates a schedule of the site "Home" (plan of 24 h Comfort); ends on its periods.
        /// </summary>
        private static void AddSchedule(PhoneSession phone, string name, string description)
        {
            // No plan is copied, so the schedule starts with one 00:00 Comfort period; the page
            // ends on its periods.
            phone.Send("tap Add schedule");
            phone.Send("tap Home");
            phone.Send("type Enter a schedule name " + name);
            phone.Send("type Additional description " + description);
            phone.Send("tap Create schedule");
        }

        /// <summary>
        /// The mode is the name of a mode button and the time is HH:mm typed into the time dialog;
        /// it ends back on the periods after Confirm period.
        /// </summary>
        private static void AddPeriod(PhoneSession phone, string mode, string time)
        {
            phone.Send("tap Add period");
            phone.Send("tap " + mode);
            phone.Send("tap lblSelectedTime");
            phone.Send("type entDialogTime " + time);
            phone.Send("tap OK");
            phone.Send("tap Confirm period");
        }

        /// <summary>
        /// Asks the server as the app does, with the access token the app holds (its MSAL cache).
        /// </summary>
        private static JsonElement ServerGet(PhoneSession phone, string path)
        {
            // The cache exists only once the app has signed in; its first AccessToken entry's
            // "secret" is used as the bearer token.
            using (var cache = JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.AppData, "msal.cache"))))
            using (var client = new HttpClient())
            {
                var token = cache.RootElement.GetProperty("AccessToken").EnumerateObject().First().Value.GetProperty("secret").GetString();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // Callers index the result, so the response is a JSON array; Clone gives an
                // element not tied to the parsed document.
                return JsonDocument.Parse(client.GetStringAsync("http://127.0.0.1:5080/api/" + path).Result).RootElement.Clone();
            }
        }

        #endregion
    }
}
