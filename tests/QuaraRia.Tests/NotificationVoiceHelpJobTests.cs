/*
 * Scripts one or more phone sessions against an ApiServer alive for each test's whole body,
 * covering the notification inbox, accepting and declining site invitations, the voice readiness
 * test, voice account linking, help pages and the app info page. Shared helpers create the site
 * and send the invitation from one session, then open the inbox on another that PhoneOf signed in
 * under the invitee's email. Sessions in a test share that server, so the tests check that what
 * one session does, such as declining, marking read or renaming, is what the others or a restarted
 * session see next.
 */
using System;
using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The notification, voice and help jobs from the start, through the screen: the notification inbox, site
    /// invitations, the voice-assistant readiness test, linking a voice assistant, help and app info.
    /// </summary>
    [Collection("Phone")]
    public class NotificationVoiceHelpJobTests
    {
        #region Fields

        /// <summary>
        /// The invitee's email, used both to sign in its sessions and to find the invitee in user
        /// lists.
        /// </summary>
        private const string Sam = "sam.taylor@example.com";
        /// <summary>
        /// The invitation text as it appears in inbox rows, also tapped to open the invitation.
        /// </summary>
        private const string Invitation = "Alex Morgan has invited you to the site Home.";

        #endregion

        #region Notification inbox

        [Fact]
        public void APushTapOpensTheInboxWhereNotificationsAreMarkedReadAndDeleted()
        {
            using (new ApiServer())
            using (var sam = PhoneOf(Sam))
            {
                // A fresh sign-in with no invitations shows no badge anywhere.
                Assert.DoesNotContain("(badge)", sam.SignIn());
                // The inviting session is disposed right after inviting; the invitation remains
                // for the invitee to receive.
                using (var alex = new PhoneSession())
                {
                    CreateSiteAndInviteSam(alex);
                }

                // The push command carries title, body, type and subtype as separated pairs; the
                // banner text and the settings badge must appear at once.
                var screen = sam.Send("push title=Site invitation;body=" + Invitation + ";type=UserInvitation;subtype=SiteAccessInvitation");
                Assert.Contains("[notification] Site invitation: " + Invitation, screen);
                Assert.Contains("SettingsPage (badge)", screen);
                // Opening the notification lands on the settings tab showing the unread count.
                screen = sam.Send("notification");
                Assert.Contains("[SettingsPage] (badge)", screen);
                Assert.Contains("#lblNewNotifications: 1 new notifications", screen);
                screen = sam.Send("tap Notifications");
                Assert.Contains("page: NotificationsPage", screen);
                Assert.Contains("label: 1 new notifications", screen);
                Assert.Contains("row: A | " + Invitation, screen);

                // The options menu offers Mark as read only while the notification is unread.
                Assert.Contains("row: Mark as read", sam.Send("tap Notification options"));
                sam.Send("tap Mark as read");
                Assert.DoesNotContain("row: Mark as read", sam.Send("tap Notification options"));
                sam.Send("tap Cancel");

                // The server keeps it read: after a restart no unread count and no badge.
                sam.Restart();
                screen = sam.Send("tap SettingsPage");
                Assert.DoesNotContain("new notifications", screen);
                Assert.DoesNotContain("(badge)", screen);
                screen = sam.Send("tap Notifications");
                Assert.Contains("label: Notifications", screen);
                Assert.Contains("row: A | " + Invitation, screen);

                // Deleting with nothing selected shows a warning; Select all then selects the
                // single notification and YES confirms deletion.
                sam.Send("tap Clear");
                screen = sam.Send("tap Delete all selected");
                Assert.True(screen.Contains("No notifications selected"), sam.Log);
                sam.Send("tap OK");
                sam.Send("tap Select all");
                Assert.Contains("1 selected", sam.Screen);
                sam.Send("tap Delete all selected");
                screen = sam.Send("tap YES");
                Assert.Contains("You have no notifications at the moment.", screen);

                // A restart reloads the inbox, so finding it empty shows the deletion was not only
                // local.
                sam.Restart();
                sam.Send("tap SettingsPage");
                Assert.Contains("You have no notifications at the moment.", sam.Send("tap Notifications"));
            }
        }

        #endregion

        #region Accept or reject a site invitation

        [Fact]
        public void AcceptingAnInvitationAddsTheSiteToTheInviteesSites()
        {
            using (new ApiServer())
            using (var alex = new PhoneSession())
            using (var sam = PhoneOf(Sam))
            {
                CreateSiteAndInviteSam(alex);
                // OpenInbox signs the invitee in and checks the invitation row is already listed.
                OpenInbox(sam);

                var screen = sam.Send("tap " + Invitation);
                Assert.Contains("popup: DialogNotification", screen);
                // Accepting from the notification dialog grants the site and offers a path to the
                // sites page.
                screen = sam.Send("tap Accept invitation");
                Assert.Contains("You have been given access to a new site.", screen);
                Assert.Contains("page: SitesPageNew", sam.Send("tap Go to sites"));

                // The accepted invitation no longer counts as new, and the invitee's Users page
                // lists the site and the invitee.
                sam.Send("tap SettingsPage");
                Assert.DoesNotContain("new notifications", sam.Screen);
                screen = sam.Send("tap Users");
                Assert.Contains("row: Home", screen);
                Assert.Contains("row: Sam Taylor | " + Sam, screen);

                // The owner sees the new member in place of the pending invitation.
                alex.Send("tap btnBack");
                screen = alex.Send("tap Users");
                Assert.Contains("row: Sam Taylor | " + Sam, screen);
                Assert.DoesNotContain("Invitation sent", screen);
            }
        }

        [Fact]
        public void DecliningDeletesTheInvitationAndAnInvitationNoLongerThereIsSaid()
        {
            using (new ApiServer())
            using (var alex = new PhoneSession())
            using (var samsPhone = PhoneOf(Sam))
            using (var samsTablet = PhoneOf(Sam))
            {
                CreateSiteAndInviteSam(alex);
                OpenInbox(samsPhone);
                // Two sessions of the same invitee both hold the invitation before either acts.
                OpenInbox(samsTablet);

                samsTablet.Send("tap " + Invitation);
                var screen = samsTablet.Send("tap Decline invitation");
                Assert.Contains("You have no notifications at the moment.", screen);
                // The two screens are joined so neither the inbox nor the Users page may show the
                // site.
                Assert.DoesNotContain("row: Home", samsTablet.Send("tap Back") + samsTablet.Send("tap Users"));

                // The phone still lists the invitation the tablet declined.
                samsPhone.Send("tap " + Invitation);
                screen = samsPhone.Send("tap Accept invitation");
                Assert.True(screen.Contains("Invite no longer exists"), samsPhone.Log);

                // From the invitation screen, back and Users reload the owner's list, which must
                // no longer mention the invitee at all.
                alex.Send("tap btnBack");
                screen = alex.Send("tap Users");
                Assert.DoesNotContain(Sam, screen);
            }
        }

        #endregion

        #region Voice-assistant readiness test

        [Fact]
        public void TheReadinessTestRenamesASiteWhoseNameIsNotVoiceFriendly()
        {
            using (new ApiServer())
            using (var alex = new PhoneSession())
            using (var alexsTablet = new PhoneSession())
            {
                // The tablet, signed in before the phone adds Home, does not know it and adds a Home of its own.
                alex.SignIn();
                alexsTablet.SignIn();
                CreateSite(alex, "Home");
                CreateSite(alexsTablet, "Home");
                OpenVoiceSetup(alex);
                // With two sites both named Home, the test reports Home as not ready.
                var screen = alex.Send("tap btnTestVoiceReadiness");
                Assert.Contains("row: Home | SITE NOT READY", screen);

                // The new name is typed into the dialog and the test runs again at once.
                alex.Send("type Enter a site name Cottage");
                screen = alex.Send("tap UPDATE AND RETEST");
                Assert.Contains("row: Cottage | SITE READY", screen);
                Assert.Contains("label: Voice test complete", screen);

                // The server renamed it: the test run again finds the new name.
                alex.Send("tap Back");
                Assert.Contains("row: Cottage | SITE READY", alex.Send("tap btnTestVoiceReadiness"));
                // One wait lets the app settle before the link button is tapped.
                alex.Send("wait 1");
                Assert.Contains("page: VoiceLinkAccount", alex.Send("tap LINK YOUR ACCOUNTS"));
            }
        }

        [Fact]
        public void TheReadinessTestOfAUserWithoutSitesSaysASiteIsNeeded()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                OpenVoiceSetup(phone);
                Assert.Contains("You need at least one site before you can test voice readiness.", phone.Send("tap btnTestVoiceReadiness"));
            }
        }

        #endregion

        #region Link a voice-assistant account

        [Fact]
        public void LinkingOpensTheAlexaOrGoogleHomeAppAndTheHelpOpensTheFaq()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                OpenVoiceSetup(phone);
                // Each button must open the store page of its assistant's app through an Android
                // view intent, and Help the FAQ in the browser.
                Assert.Contains("page: VoiceLinkAccount", phone.Send("tap btnLinkAccounts"));
                Assert.Contains("[android] opens android.intent.action.VIEW market://details?id=com.amazon.dee.app", phone.Send("tap btnAlexa"));
                Assert.Contains("[android] opens android.intent.action.VIEW market://details?id=com.google.android.apps.chromecast.app", phone.Send("tap btnGoogle"));
                Assert.Contains("[Browser] https://help.quararia.example/faq", phone.Send("tap btnHelp"));
            }
        }

        #endregion

        #region Help, FAQ, info cards, app info

        [Fact]
        public void InfoCardsHelpAppInfoWithItsOverlaySwitchAndADialogLink()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                // Before sign-in, Help runs the info cards from Welcome through three NEXT taps to
                // Share, and DONE returns to the sign-in page.
                Assert.Contains("label: Welcome", phone.Send("tap Help"));
                phone.Send("tap NEXT");
                phone.Send("tap NEXT");
                Assert.Contains("label: Share", phone.Send("tap NEXT"));
                Assert.Contains("page: LoginSignup", phone.Send("tap DONE"));

                phone.SignIn();
                // The LOCAL label marks the environment overlay shown on the settings page.
                Assert.Contains("label: LOCAL", phone.Send("tap SettingsPage"));
                Assert.Contains("[Browser] https://help.quararia.example/faq", phone.Send("tap Help"));
                Assert.Contains("#lblVersion: v 1.0.0 LOCAL", phone.Send("tap App info"));
                // Four taps on the version label, then a fifth whose screen must carry the toast
                // and a version without the environment suffix.
                for (var i = 0; i < 4; i++)
                {
                    phone.Send("tap lblVersion");
                }
                var screen = phone.Send("tap lblVersion");
                Assert.Contains("[Toast top, 5 s] The environment overlay will be hidden, if applicable.", screen);
                Assert.Contains("#lblVersion: v 1.0.0" + Environment.NewLine, screen);
                // Going back, the settings page must no longer show the overlay.
                Assert.DoesNotContain("label: LOCAL", phone.Send("back"));

                // The add-appliance dialog for an unknown ID links to support.
                phone.Send("tap SitesPageNew");
                phone.Send("tap btnCreateSite");
                phone.Send("tap SKIP");
                phone.Send("type txtSiteName Home");
                phone.Send("tap Create site");
                Assert.Contains("label: Create a zone", phone.Send("tap ADD PRODUCT"));
                phone.Send("tap SKIP");
                phone.Send("tap btnManualEntry");
                // An ID and PIN the server does not know lead to a dialog offering contact
                // support, which opens the mail client.
                phone.Send("type txtApplianceId 00AABBCCDDEE");
                phone.Send("type txtPin 9999");
                Assert.Contains("row: Contact support", phone.Send("tap btnNext"));
                Assert.Contains("[Browser] mailto:support@vendor.example", phone.Send("tap Contact support"));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A phone on which the sign-in page signs in the world's user with the given email (the browser sends it as
        /// the login hint).
        /// </summary>
        private static PhoneSession PhoneOf(string email)
        {
            // The variable is set only around construction and cleared in finally even if
            // construction throws, so later sessions sign in as the default user.
            Environment.SetEnvironmentVariable("QUARARIA_SIGNIN_EMAIL", email);
            try
            {
                return new PhoneSession();
            }
            finally
            {
                Environment.SetEnvironmentVariable("QUARARIA_SIGNIN_EMAIL", null);
            }
        }

        private static void CreateSite(PhoneSession phone, string name)
        {
            // Expects the sites page with its create button; SKIP passes the step before the name
            // entry, and DONE closes the confirmation.
            phone.Send("tap btnCreateSite");
            phone.Send("tap SKIP");
            phone.Send("type txtSiteName " + name);
            phone.Send("tap Create site");
            phone.Send("tap DONE");
        }

        /// <summary>
        /// Alex signs in, creates the site Home and invites Sam; the phone stays on the users page.
        /// </summary>
        private static void CreateSiteAndInviteSam(PhoneSession alex)
        {
            // Ends on the users page after the confirmation text appears; further taps in the
            // tests start from there.
            alex.SignIn();
            CreateSite(alex, "Home");
            alex.Send("tap SettingsPage");
            alex.Send("tap Users");
            alex.Send("tap btnAddUser");
            alex.Send("tap Home");
            alex.Send("type entDialog " + Sam);
            Assert.Contains("Invitation sent", alex.Send("tap Send invite"));
        }

        private static void OpenVoiceSetup(PhoneSession phone)
        {
            // Works from any page with the settings tab visible, ending on the voice setup page.
            phone.Send("tap SettingsPage");
            phone.Send("tap Link your accounts");
        }

        private static void OpenInbox(PhoneSession phone)
        {
            // Signs in first, so it must not be used on a session that is already signed in; the
            // assertion fails if the invitation has not reached the inbox.
            phone.SignIn();
            phone.Send("tap SettingsPage");
            Assert.Contains("row: A | " + Invitation, phone.Send("tap Notifications"));
        }

        #endregion
    }
}
