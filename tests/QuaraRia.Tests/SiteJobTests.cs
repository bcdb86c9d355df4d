/*
 * Drives the site screens of the app through PhoneSession's text commands ("tap", "type", "back")
 * and checks the screen text each command returns. A restart reloads from the server, so state
 * found on the screen after Restart proves the server kept it. Each test creates its ApiServer
 * before its phones, so the server is disposed last when the using blocks unwind. The private
 * steps chain from a site's overview: AddSite ends there, OpenUsers goes from it to the users
 * page, and Invite and InviteAndAccept start on that page. InviteAndAccept hands back a second
 * signed-in phone that the caller must dispose.
 */
using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The site jobs through the phone: sites (browse, add, rename, delete or leave, transfer) and their users (invite,
    /// remove); the world's other user (Sam) answers invitations on a phone of their own.
    /// </summary>
    [Collection("Phone")]
    public class SiteJobTests
    {
        /// <summary>
        /// The address passed to PhoneSession for the second user's phone and typed into the invite
        /// dialog.
        /// </summary>
        private const string Sam = "sam.taylor@example.com";
        /// <summary>
        /// Screen text of the time zone entry once Athens' zone is chosen; finding it on the edit
        /// page after a restart shows the server stored the choice.
        /// </summary>
        private const string Athens = "entry: \"(UTC+02:00) Athens, Bucharest\" (Time zone)";

        [Fact]
        public void TheSitesListOpensASiteOverviewThatSwitchesSiteAndAPullFetchesASiteAddedElsewhere()
        {
            // The server is declared first so it is disposed after both phones.
            using (new ApiServer())
            using (var phone = new PhoneSession())
            using (var other = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                // Back from the new site's overview, the list row shows the site with no zones
                // yet.
                Assert.Contains("row: Home | 0 zones", phone.Send("back"));

                // A second phone, signed in the same way as the first, adds a site the first phone
                // has not loaded.
                other.SignIn();
                AddSite(other, "Cottage");

                // The second phone's site reaches this one only through the pull, and both rows
                // must then be listed.
                var screen = phone.Send("tap pullToRefresh");
                Assert.Contains("row: Cottage | 0 zones", screen);
                Assert.Contains("row: Home | 0 zones", screen);
                screen = phone.Send("tap Home");
                Assert.Contains("label #lblSiteName: Home", screen);
                Assert.Contains("label: NO ZONES", phone.Send("tap pullToRefreshOverview"));
                screen = phone.Send("tap btnSwitchSite");
                // The switch list holds the other sites but not the one already open.
                Assert.Contains("page: SelectSite", screen);
                Assert.Contains("row: Cottage", screen);
                Assert.DoesNotContain("row: Home", screen);
                // Tapping the other site switches the overview to it.
                Assert.Contains("label #lblSiteName: Cottage", phone.Send("tap Cottage"));
            }
        }

        [Fact]
        public void AddingASiteWithAChosenTimeZoneEndsOnItsOverviewAndTheServerKeepsBoth()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                Assert.Contains("label: Name your site", phone.Send("tap Add site"));
                // This is the phone's first add, so the info cards show and SKIP is tapped without
                // checking.
                phone.Send("tap SKIP");
                phone.Send("type txtSiteName Home");
                Assert.Contains(Athens, PickAthens(phone));
                Assert.Contains("label: SITE CREATED", phone.Send("tap Create site"));
                Assert.Contains("label #lblSiteName: Home", phone.Send("tap DONE"));

                // Restart reloads from the server, so finding Athens on the edit page proves the
                // time zone was stored and not only shown.
                phone.Restart();
                Assert.Contains(Athens, OpenEditSite(phone, "Home"));
            }
        }

        [Fact]
        public void RenamingASiteAndChangingItsTimeZoneShowsOnItsOverviewAndTheServerKeepsBoth()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                phone.Send("tap btnSiteSettings");
                phone.Send("tap lblSiteDetails");
                // Tapping the name row opens the edit form, and its Save changes area is the sign
                // it is open.
                Assert.Contains("tap-area: Save changes", phone.Send("tap Site name Home"));
                phone.Send("type txtSiteName Beach House");
                PickAthens(phone);
                var screen = phone.Send("tap Save changes");
                Assert.Contains("page: SiteDetailsPage", screen);
                Assert.Contains("label: Beach House", screen);
                phone.Send("tap Back");
                // Two backs: from the details page, then from settings to the overview, which
                // shows the new name.
                Assert.Contains("label #lblSiteName: Beach House", phone.Send("tap Back"));

                phone.Restart();
                Assert.Contains(Athens, OpenEditSite(phone, "Beach House"));
            }
        }

        [Fact]
        public void ASiteNeedsANameAndOneNoOtherSiteHasWhenAddedOrRenamed()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                phone.Send("tap Add site");
                phone.Send("tap SKIP");
                // An empty name is refused; OK closes the dialog and leaves the form for a retry.
                Assert.Contains("label #lblDialogTitle: Could not add site", phone.Send("tap Create site"));
                phone.Send("tap OK");
                phone.Send("type txtSiteName Home");
                phone.Send("tap Create site");
                phone.Send("tap DONE");
                phone.Send("back");
                // Second add on this phone: the test taps no SKIP here.
                phone.Send("tap Add site");
                // Lower-case "home" against the existing "Home" is refused, so names that differ
                // only in case count as the same.
                phone.Send("type txtSiteName home");
                Assert.Contains("label #lblDialogTitle: Name already in use", phone.Send("tap Create site"));
                phone.Send("tap OK");
                phone.Send("type txtSiteName Flat 3B");
                phone.Send("tap Create site");
                phone.Send("tap DONE");
                phone.Send("tap btnSiteSettings");
                phone.Send("tap lblSiteDetails");
                phone.Send("tap Site name Flat B");
                phone.Send("type txtSiteName Home");
                Assert.Contains("label #lblDialogTitle: Name already in use", phone.Send("tap Save changes"));
                phone.Send("tap OK");
                // A type command with no text; the rename must then fail with its own dialog
                // title.
                phone.Send("type txtSiteName");
                Assert.Contains("label #lblDialogTitle: Could not rename site", phone.Send("tap Save changes"));

                // After a restart the list comes from the server, which must still hold both
                // sites.
                phone.Restart();
                var screen = phone.Send("back");
                Assert.Contains("row: Flat B", screen);
                Assert.Contains("row: Home", screen);
            }
        }

        [Fact]
        public void AUserLeavesASiteAndItsOwnerDeletesIt()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                OpenUsers(phone);
                // InviteAndAccept returns a phone the caller owns; the using block disposes it.
                using (var sam = InviteAndAccept(phone))
                {
                    // The accepted user now appears on the owner's list with the User role.
                    Assert.Contains("row: Sam Taylor | sam.taylor@example.com | User", phone.Send("tap lstUsers"));
                    sam.Send("tap Home");
                    sam.Send("tap btnSiteSettings");
                    // For a user who is not the owner, this delete flow takes them off the site,
                    // as the owner's list shows once the block ends.
                    Assert.Contains("label #lblDialogMessage: This cannot be undone.", sam.Send("tap Delete site"));
                    Assert.Contains("label: NO SITE FOUND", sam.Send("tap YES, DELETE"));
                }
                Assert.DoesNotContain("Sam Taylor", phone.Send("tap lstUsers"));

                phone.Send("tap Back");
                // The owner's dialog asks a different question than the user's did.
                Assert.Contains("label #lblDialogMessage: Are you sure you want to delete this site?", phone.Send("tap Delete site"));
                Assert.Contains("label: NO SITE FOUND", phone.Send("tap YES, DELETE"));
                // Still no site after a restart, so the delete reached the server.
                Assert.Contains("label: NO SITE FOUND", phone.Restart());
            }
        }

        [Fact]
        public void TheOwnerTransfersASiteToAUserWhoThenOwnsIt()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                OpenUsers(phone);
                using (var sam = InviteAndAccept(phone))
                {
                    phone.Send("tap Back");
                    // The transfer list offers users already on the site, here the one just
                    // accepted.
                    Assert.Contains("row: Sam Taylor | sam.taylor@example.com", phone.Send("tap lblTransfer"));
                    Assert.Contains("make Sam Taylor the owner of Home?", phone.Send("tap Sam Taylor"));
                    Assert.Contains("label #lblDetail: Sam Taylor is now the owner of the site.", phone.Send("tap Make owner"));
                    // Once ownership has moved, the former owner's settings no longer offer the
                    // transfer.
                    Assert.DoesNotContain("Transfer site ownership", phone.Send("tap COMPLETE"));
                    var screen = phone.Send("tap lblUsers");
                    Assert.Contains("row: Sam Taylor | sam.taylor@example.com | Owner", screen);
                    Assert.Contains("row: Alex Morgan | alex.morgan@example.com | User", screen);

                    // The new owner's phone needs a pull before its settings show the transfer
                    // option that only the owner gets.
                    sam.Send("tap pullToRefresh");
                    sam.Send("tap Home");
                    Assert.Contains("label #lblTransfer: Transfer site ownership", sam.Send("tap btnSiteSettings"));
                }
            }
        }

        [Fact]
        public void OwnershipGoesToNoOneWhoHasLeftTheSite()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                OpenUsers(phone);
                using (var sam = InviteAndAccept(phone))
                {
                    phone.Send("tap Back");
                    // The transfer list is opened while the user is still on the site; the user
                    // then leaves from their own phone, so the tap below picks someone no longer
                    // there and the server refuses.
                    phone.Send("tap lblTransfer");
                    sam.Send("tap Home");
                    sam.Send("tap btnSiteSettings");
                    sam.Send("tap Delete site");
                    sam.Send("tap YES, DELETE");
                    phone.Send("tap Sam Taylor");
                    Assert.Contains("label #lblDialogTitle: Could not transfer ownership", phone.Send("tap Make owner"));
                }
            }
        }

        [Fact]
        public void TheOwnerInvitesAUserByEmailWhoSeesTheInvitation()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            using (var sam = new PhoneSession(Sam))
            {
                phone.SignIn();
                AddSite(phone, "Home");
                phone.Send("tap SettingsPage");
                Assert.Contains("row: Alex Morgan | alex.morgan@example.com | Owner", phone.Send("tap lblUsers"));
                // Inviting from the settings tab first asks which site, and the list offers Home.
                Assert.Contains("row: Home", phone.Send("tap btnAddUser"));
                Assert.Contains("label #lblDialogTitle: Invite user", phone.Send("tap Home"));
                phone.Send("type entDialog " + Sam);
                // Until accepted, the invitee's row shows the address in both the name and email
                // columns, with a Delete action.
                Assert.Contains("row: sam.taylor@example.com | sam.taylor@example.com | Invitation sent | Delete", phone.Send("tap Send invite"));

                sam.SignIn();
                Assert.Contains("label #lblNewNotifications: 1 new notifications", sam.Send("tap SettingsPage"));
                Assert.Contains("Alex Morgan has invited you to the site Home.", sam.Send("tap lblNotifications"));
            }
        }

        [Fact]
        public void NoInvitationGoesToAnInvalidEmailTheOwnerOrSomeoneAlreadyInvited()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                OpenUsers(phone);
                phone.Send("tap btnAddUser");
                // Send invite with an empty address, and below with a malformed one, keeps the
                // dialog open instead of sending.
                Assert.Contains("label #lblDialogTitle: Invite user", phone.Send("tap Send invite"));
                phone.Send("type entDialog not-an-email");
                Assert.Contains("label #lblDialogTitle: Invite user", phone.Send("tap Send invite"));
                phone.Send("type entDialog alex.morgan@example.com");
                // The signed-in user's own address is refused.
                Assert.Contains("label #lblDialogTitle: You already have access", phone.Send("tap Send invite"));
                phone.Send("tap OK");
                Invite(phone);
                // A second invite to the same address while the first is pending is refused.
                Assert.Contains("label #lblDialogTitle: Invite already pending", Invite(phone));
                phone.Send("tap OK");
                var screen = phone.Send("tap lstUsers");
                // Exactly one pending row, and the malformed address never became an invitation.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "Invitation sent"));
                Assert.DoesNotContain("not-an-email", screen);
            }
        }

        [Fact]
        public void TheOwnerCancelsAnInvitationAndRemovesAUserWhoThenLosesTheSite()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                phone.SignIn();
                AddSite(phone, "Home");
                OpenUsers(phone);
                Invite(phone);
                // Delete on a pending invitation cancels it, and the address disappears from the
                // list.
                Assert.Contains("remove sam.taylor@example.com's access to Home?", phone.Send("tap Delete"));
                phone.Send("tap Remove site access");
                Assert.DoesNotContain(Sam, phone.Send("tap lstUsers"));

                // The same address can be invited again after the cancellation, this time
                // accepted.
                using (var sam = InviteAndAccept(phone))
                {
                    Assert.Contains("row: Sam Taylor | sam.taylor@example.com | User | Delete", phone.Send("tap lstUsers"));
                    Assert.Contains("remove Sam Taylor's access to Home?", phone.Send("tap Delete"));
                    phone.Send("tap Remove site access");
                    Assert.DoesNotContain("Sam Taylor", phone.Send("tap lstUsers"));

                    // The removed user learns of it on restart through the toast and an empty
                    // sites list.
                    var screen = sam.Restart();
                    Assert.Contains("[Toast top, 5 s] Your access to a site has been removed.", screen);
                    Assert.Contains("label: NO SITE FOUND", screen);
                }
            }
        }

        #region Steps

        /// <summary>
        /// Adds a site from the sites list (skipping the first visit's info cards); ends on its overview.
        /// </summary>
        private static string AddSite(PhoneSession phone, string name)
        {
            // The info cards may or may not show after Add site, so SKIP is tapped only when the
            // popup is on the screen.
            if (phone.Send("tap Add site").Contains("popup: InfoCardPage"))
            {
                phone.Send("tap SKIP");
            }
            phone.Send("type txtSiteName " + name);
            phone.Send("tap Create site");
            // Returns the overview screen reached after DONE.
            return phone.Send("tap DONE");
        }

        /// <summary>
        /// Picks Athens' time zone on the add or edit site page.
        /// </summary>
        private static string PickAthens(PhoneSession phone)
        {
            // Fails the test at once if the picker did not open.
            Assert.Contains("popup: DialogSFPicker", phone.Send("tap Time zone picker"));
            phone.Send("tap (UTC+02:00) Athens, Bucharest");
            // Returns the page after OK, which should show the chosen entry.
            return phone.Send("tap OK");
        }

        /// <summary>
        /// From the overview the app opens on, back to the sites list (fetched from the server), then the site's
        /// edit page.
        /// </summary>
        private static string OpenEditSite(PhoneSession phone, string name)
        {
            // After a restart the app opens on a site's overview; back leads to the sites list.
            phone.Send("back");
            phone.Send("tap " + name);
            phone.Send("tap btnSiteSettings");
            phone.Send("tap lblSiteDetails");
            // The name row's text includes the current name, so the caller must pass the name the
            // server holds.
            return phone.Send("tap Site name " + name);
        }

        /// <summary>
        /// From a site's overview to its users.
        /// </summary>
        private static void OpenUsers(PhoneSession phone)
        {
            phone.Send("tap btnSiteSettings");
            phone.Send("tap lblUsers");
        }

        /// <summary>
        /// Invites Sam from a site's users page.
        /// </summary>
        private static string Invite(PhoneSession phone)
        {
            phone.Send("tap btnAddUser");
            phone.Send("type entDialog " + Sam);
            return phone.Send("tap Send invite");
        }

        /// <summary>
        /// Invites Sam from a site's users page; Sam signs in on a phone of their own, accepts the invitation from the
        /// notifications and goes to the sites list.
        /// </summary>
        private static PhoneSession InviteAndAccept(PhoneSession phone)
        {
            // Invite leaves the owner on the users page with the pending row.
            Invite(phone);
            // A new phone on each call; the caller owns it and must dispose it.
            var sam = new PhoneSession(Sam);
            sam.SignIn();
            sam.Send("tap SettingsPage");
            sam.Send("tap lblNotifications");
            // The notification text names the site Home, so this step only works for invitations
            // to a site called Home.
            sam.Send("tap Alex Morgan has invited you to the site Home.");
            sam.Send("tap Accept invitation");
            // Ends on the invited user's sites list, where the tests continue.
            sam.Send("tap Go to sites");
            return sam;
        }

        #endregion
    }
}
