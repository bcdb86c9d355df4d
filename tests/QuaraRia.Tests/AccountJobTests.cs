/*
 * Drives the whole app through a PhoneSession against a local ApiServer. The session takes text
 * commands ("tap", "type", "wait", "network on/off") and gives back the screen as text, while the
 * server starts with configuration overrides passed as key and value pairs. Each test checks
 * substrings of that screen text, files the app writes under the session's AppData folder, or the
 * session log. The order of the using blocks matters: where one phone outlives a server and meets
 * a new one, the phone keeps its own stored state but the new server starts with none.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The account's jobs through the phone: launch gates and checks, sign-in's error paths, password and phone number,
    /// sign-out, account deletion, profile and preferences.
    /// </summary>
    [Collection("Phone")]
    public class AccountJobTests
    {
        #region Launch

        /// <summary>
        /// Both cases check the screen the app reaches without any sign-in step of the test's own,
        /// then check what the update button opens.
        /// </summary>
        [Fact]
        public void AnOutdatedAppStopsAtTheUpdatePageAndAnUnsupportedOneSendsTheUserToTheSuccessorApp()
        {
            // A minimum version of 99.0 is above the app's, so the version check stops the app at
            // launch. phone.Screen is read without sending any command.
            using (new ApiServer(("MinimumAppVersions__BrisaroWiFi", "99.0")))
            using (var phone = new PhoneSession())
            {
                Assert.Contains("page: UpdateAppPage", phone.Screen);
                Assert.Contains("[android] opens android.intent.action.VIEW market://details?id=", phone.Send("tap btnUpdate"));
            }
            // Making the feature toggle at index 0 visible sends the user to the
            // no-longer-supported page. It appears only once SignIn has run.
            using (new ApiServer(("FeatureToggles__0__IsVisible", "true")))
            using (var phone = new PhoneSession())
            {
                Assert.Contains("page: AppNoLongerSupportedPage", phone.SignIn());
                Assert.Contains("market://search?q=CapaConnect", phone.Send("tap btnUpdate"));
            }
        }

        /// <summary>
        /// While offline, a retry must leave the popup in place. Only a retry after "network on"
        /// reaches the sites page.
        /// </summary>
        [Fact]
        public void WithoutInternetTheNoInternetPopupStaysUntilTheConnectionIsBack()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                Assert.Contains("page: PopupNoInternet", phone.Send("network off"));
                phone.Send("tap TRY AGAIN");
                // The 2.5-second wait gives the retry time to finish. The popup's button still
                // being on screen shows the retry failed and kept the popup.
                Assert.Contains("label #btnTryAgain: TRY AGAIN", phone.Send("wait 2.5"));
                phone.Send("network on");
                phone.Send("tap TRY AGAIN");
                Assert.Contains("page: SitesPageNew", phone.Send("wait 2.5"));
            }
        }

        #endregion

        #region Sign-in's error paths

        /// <summary>
        /// One phone meets two servers in turn. The first blocks the account, and the second knows
        /// nothing of it, so the terms are asked for again.
        /// </summary>
        [Fact]
        public void ABlockedAccountGetsItsDialogAndDeclinedTermsLeaveTheUserSignedOut()
        {
            using (var phone = new PhoneSession())
            {
                // Index 0 of the server's block list holds the e-mail the phone signs in with, so
                // SignIn ends on the blocked dialog instead of the sites page.
                using (new ApiServer(("BlockedUsers__0", "alex.morgan@example.com")))
                {
                    var screen = phone.SignIn();
                    Assert.Contains("label #lblDialogTitle: Account blocked", screen);
                    Assert.Contains("row: Contact support", screen);
                    Assert.Contains("page: LoginSignup", phone.Send("tap OK"));
                }
                using (new ApiServer())
                {
                    // A plain tap on Sign in is used here so the terms popup can be declined. The
                    // new server has no record of the terms being accepted.
                    Assert.Contains("popup: DialogMessageTerms", phone.Send("tap Sign in"));
                    Assert.Contains("page: LoginSignup", phone.Send("tap Cancel"));
                    // A restart after declining still lands on the sign-in page, so declining
                    // stored no session.
                    Assert.Contains("page: LoginSignup", phone.Restart());
                }
            }
        }

        #endregion

        #region Password and phone number

        /// <summary>
        /// Both help entries on the sign-in page come back to LoginSignup. The reset from Settings
        /// returns to SettingsPage with no popup left open.
        /// </summary>
        [Fact]
        public void ThePasswordResetAndPhoneChangeFlowsReturnToTheirPages()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                Assert.Contains("row: Forgotten password", phone.Send("tap Need help?"));
                Assert.Contains("page: LoginSignup", phone.Send("tap Forgotten password"));
                phone.Send("tap Need help?");
                Assert.Contains("page: LoginSignup", phone.Send("tap Change phone number"));

                phone.SignIn();
                phone.Send("tap SettingsPage");
                Assert.Contains("page: SettingsPage", phone.Send("tap Reset password"));
                Assert.DoesNotContain("popup:", phone.Screen);
            }
        }

        /// <summary>
        /// Builds a changed copy of the world file, so the server serves a user with no e-mail.
        /// </summary>
        [Fact]
        public void APhoneAccountChangesItsNumberFromSettings()
        {
            // The world's user as a phone-number account (no e-mail); on the phone-change page they enter a new number.
            var world = JsonNode.Parse(File.ReadAllText(Path.Combine(Root.Path, "stubs/world.json")));
            // With Email null the user counts as a phone-number account, which is why Settings
            // later shows no Reset password row.
            world["User"]["Email"] = null;
            // A new GUID in the file name keeps each run's world file apart from the others in the
            // temp folder.
            var worldFile = Path.Combine(Path.GetTempPath(), "quararia-world-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(worldFile, world.ToJsonString());
            // QUARARIA_WORLD points the server at the changed world. B2C__NewPhoneNumber is the
            // number that the phone-change step gives back.
            using (new ApiServer(("QUARARIA_WORLD", worldFile), ("B2C__NewPhoneNumber", "+447700900999")))
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                var screen = phone.Send("tap SettingsPage");
                Assert.DoesNotContain("Reset password", screen);
                Assert.Contains("page: SettingsPage", phone.Send("tap Change phone number"));
                // The number the server stored, as its answer put it in the cached user.
                Assert.Contains("+447700900999", File.ReadAllText(Path.Combine(phone.AppData, "Akavache.UserAccount.json")));
            }
            // The file is deleted only after both using blocks have disposed the phone and server
            // that read it.
            File.Delete(worldFile);
        }

        #endregion

        #region Sign out

        /// <summary>
        /// The notification token in Preferences.json is the sign of a push registration: set at
        /// sign-in, emptied at sign-out.
        /// </summary>
        [Fact]
        public void SigningOutUnregistersThePushRegistrationAndEndsTheSession()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                var preferences = Path.Combine(phone.AppData, "Preferences.json");
                // The pattern takes 36 characters from hex digits and hyphens, the length of a
                // GUID in its usual form (32 hex digits and 4 hyphens).
                Assert.Matches("\"AzureNotificationToken\": \"[0-9a-f-]{36}\"", File.ReadAllText(preferences));

                phone.Send("tap SettingsPage");
                // The first tap on sign-out only opens a confirmation. Cancel keeps the user on
                // SettingsPage, and only the dialog's "Sign out" ends the session.
                Assert.Contains("label #lblDialogMessage: Are you sure you want to sign out?", phone.Send("tap btnSignOut"));
                Assert.Contains("page: SettingsPage", phone.Send("tap Cancel"));
                phone.Send("tap btnSignOut");
                Assert.Contains("page: LoginSignup", phone.Send("tap Sign out"));
                // The token is emptied in the stored preferences at the moment the app returns to
                // LoginSignup.
                Assert.Contains("\"AzureNotificationToken\": \"\"", File.ReadAllText(preferences));
                // A restart after sign-out opens the sign-in page, so the signed-out state was
                // stored.
                Assert.Contains("page: LoginSignup", phone.Restart());
            }
        }

        /// <summary>
        /// The phone's stored session outlives the first server. The second server, a new one, is
        /// asked about a user it has never seen.
        /// </summary>
        [Fact]
        public void AnAccountTheServerNoLongerKnowsIsSignedOutAtTheNextStart()
        {
            using (var phone = new PhoneSession())
            {
                // Disposing this server ends it, but the phone keeps the signed-in state it
                // cached.
                using (new ApiServer())
                {
                    phone.SignIn();
                }
                // A new server holds no record of the user; the token is still valid, the status check signs out.
                using (new ApiServer())
                {
                    phone.Restart();
                    // The one-second wait leaves time for the status check after the restart.
                    // phone.Log is the assertion message, so a failure shows the app's log.
                    Assert.True(phone.Send("wait 1").Contains("page: LoginSignup"), phone.Log);
                }
            }
        }

        #endregion

        #region Delete account

        /// <summary>
        /// The delete dialog is cancelled once before the delete is confirmed, to check that
        /// cancelling keeps the account and the page.
        /// </summary>
        [Fact]
        public void DeletingTheAccountSignsOutAndTheServerForgetsTheUser()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                phone.Send("tap SettingsPage");
                // The dialog's buttons are labelled CANCEL and YES, DELETE in capitals, and the
                // taps must match them exactly.
                Assert.Contains("popup: DialogDeleteAccount", phone.Send("tap Delete account"));
                Assert.Contains("page: SettingsPage", phone.Send("tap CANCEL"));
                phone.Send("tap Delete account");
                Assert.Contains("page: LoginSignup", phone.Send("tap YES, DELETE"));
                // Signing in again registers a new user, who has not accepted the terms yet.
                Assert.Contains("popup: DialogMessageTerms", phone.Send("tap Sign in"));
            }
        }

        #endregion

        #region Edit profile

        /// <summary>
        /// Signs in step by step, choosing New Zealand as the country and agreeing to the terms, so
        /// the profile starts with that country.
        /// </summary>
        [Fact]
        public void EditingTheProfileSavesNameAndCountryOnTheServer()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.Send("tap Sign in");
                phone.Send("tap New Zealand");
                phone.Send("tap OK");
                phone.Send("tap I agree");
                phone.Send("tap SettingsPage");
                phone.Send("tap Edit profile");
                // "type" writes the text after the field's label, here Jo into the First name
                // entry.
                phone.Send("type First name Jo");
                // The country picker is tapped by the text it shows, "New Zealand selected".
                phone.Send("tap New Zealand selected");
                phone.Send("tap Ireland");
                // After OK the entry shows Ireland, before anything is saved with itemDone.
                Assert.Contains("entry: \"Ireland\" (Country)", phone.Send("tap OK"));
                Assert.Contains("page: SettingsPage", phone.Send("tap itemDone"));

                // Signing out and in again reloads the user from the server, so the checks below
                // read what the server stored, not the page's own edits.
                SignOutAndIn(phone);
                Assert.Contains("label #lblUsersName: Jo Morgan", phone.Send("tap SettingsPage"));
                Assert.Contains("entry: \"Ireland\" (Country)", phone.Send("tap Edit profile"));
            }
        }

        /// <summary>
        /// An empty first name blocks the save. Leaving with unsaved changes asks first, and
        /// discarding them brings back the stored name.
        /// </summary>
        [Fact]
        public void AnEmptyNameIsNotSavedAndLeavingWithChangesAsksFirst()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                phone.Send("tap SettingsPage");
                phone.Send("tap Edit profile");
                // "type" with no text after the label leaves the First name entry empty.
                phone.Send("type First name");
                // itemDone with an empty name stays on EditProfilePage instead of returning to
                // Settings.
                Assert.Contains("page: EditProfilePage", phone.Send("tap itemDone"));
                Assert.Contains("label #lblDialogTitle: Unsaved changes", phone.Send("tap itemClose"));
                Assert.Contains("page: SettingsPage", phone.Send("tap Discard changes"));
                // After discarding, the entry again shows the first name the server holds.
                Assert.Contains("entry: \"Alex\" (First name)", phone.Send("tap Edit profile"));
            }
        }

        #endregion

        #region Privacy and preferences

        /// <summary>
        /// The legal rows open the browser at their pages. Ticking the marketing box is checked
        /// again after a fresh sign-in, so it must come from the server.
        /// </summary>
        [Fact]
        public void MarketingConsentIsSavedOnTheServerAndTheLegalLinksOpen()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                phone.Send("tap SettingsPage");
                phone.Send("tap Privacy and terms");
                Assert.Contains("[Browser] https://www.quararia.example/privacy", phone.Send("tap Privacy"));
                Assert.Contains("[Browser] https://www.quararia.example/cookies", phone.Send("tap Cookie Statement"));
                // The tap toggles the box, and the screen shows it as [x] right away.
                Assert.Contains("checkbox #chkAgreedToMarketing: [x]", phone.Send("tap chkAgreedToMarketing"));
                Assert.Contains("page: SettingsPage", phone.Send("tap Back"));

                // The consent is read again only after a sign-out and sign-in, so a value kept
                // only on the phone would not pass.
                SignOutAndIn(phone);
                phone.Send("tap SettingsPage");
                Assert.Contains("checkbox #chkAgreedToMarketing: [x]", phone.Send("tap Privacy and terms"));
            }
        }

        #endregion

        /// <summary>
        /// Signs out from Settings and in again (country and terms known): the user the server holds.
        /// </summary>
        private static void SignOutAndIn(PhoneSession phone)
        {
            // The screen must be SettingsPage, since the sign-out button is tapped straight away.
            // The second tap confirms the dialog, and the plain tap on Sign in needs no country or
            // terms steps.
            phone.Send("tap btnSignOut");
            phone.Send("tap Sign out");
            phone.Send("tap Sign in");
        }
    }
}
