/*
 * Exercises the model classes without any UI or server: attribute validation with the Errors and
 * HasErrors state it keeps, display texts computed from raw fields, the search for a schedule's
 * next period relative to the site's current day, and how notifications are classified and read
 * from JSON. Validation state changes only when ValidateProperty is called, not when a property is
 * set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The rules the first commit's models carry: validation by their attributes and the texts they compute.
    /// </summary>
    public class ModelTests
    {
        #region Validation

        [Fact]
        public void RequiredNameIsReportedUntilFilledIn()
        {
            // An empty first name breaks the Required rule, so the property's error holds the
            // standard required message and HasErrors is true.
            var user = new User { FirstName = "" };

            Assert.False(user.ValidateProperty(nameof(User.FirstName)));
            Assert.Equal("The FirstName field is required.", user.Errors[nameof(User.FirstName)]);
            Assert.True(user.HasErrors);

            // After the fix, ValidateProperty must run again; the indexer then returns null for
            // the property and HasErrors turns false.
            user.FirstName = "Ann";

            Assert.True(user.ValidateProperty(nameof(User.FirstName)));
            Assert.Null(user.Errors[nameof(User.FirstName)]);
            Assert.False(user.HasErrors);
        }

        #endregion

        #region Computed texts

        [Fact]
        public void UserNamesDropBackslashes()
        {
            // Backslashes are removed, not interpreted: the verbatim An\n becomes "Ann" and O\Neil
            // becomes "ONeil".
            var user = new User { FirstName = @"An\n", LastName = @"O\Neil" };

            Assert.Equal("Ann ONeil", user.FullName);
        }

        [Fact]
        public void PeriodStartTimeIsShownAsHoursAndMinutes()
        {
            // StartTime counts minutes from midnight: 425 is 7 hours and 5 minutes, shown as
            // "07:05".
            Assert.Equal("07:05", new DirectSchedulePeriod { StartTime = 425 }.FormattedStartTime);
        }

        [Fact]
        public void PendingInvitationIsShownByItsEmail()
        {
            // A pending invitation shows the email in lower case, and its initial is the first
            // letter in upper case.
            var invitee = new DirectSiteUser { Email = "Ann@Example.COM", IsPendingInvitation = true };

            Assert.Equal("ann@example.com", invitee.FullName);
            Assert.Equal("A", invitee.Initials);
        }

        [Fact]
        public void OwnerEmailIsShownToSecondaryUsersOnly()
        {
            Assert.True(new DirectSite { RoleName = "Secondary", PrimaryUserEmail = "owner@example.com" }.IsPrimaryEmailDisplayed);
            Assert.False(new DirectSite { RoleName = "Primary", PrimaryUserEmail = "owner@example.com" }.IsPrimaryEmailDisplayed);
        }

        #endregion

        #region Schedules

        [Fact]
        public void NextPeriodIsFoundOnADayWithoutPeriodsAndBeforeTheDaysFirstPeriod()
        {
            // DayOfWeek counts Sunday as 0; adding 6 modulo 7 makes Monday 0 and Sunday 6, e.g.
            // Wednesday's 3 becomes 2.
            var today = (short)(((int)App.GetDateTimeForSiteTimeZone(DateTime.UtcNow).DayOfWeek + 6) % 7);
            var tomorrowsFirst = new DirectSchedulePeriod { DayOfWeek = (short)((today + 1) % 7), StartTime = 360 };

            var freeToday = new DirectSchedule { DirectSchedulePeriods = new List<DirectSchedulePeriod> { tomorrowsFirst } };
            // With no period today, the search moves on to tomorrow and finds its 360-minute
            // period.
            Assert.Equal(360, freeToday.NextPeriod.StartTime);

            var lastMinuteOnly = new DirectSchedulePeriod { DayOfWeek = today, StartTime = 1439 };
            var lateToday = new DirectSchedule { DirectSchedulePeriods = new List<DirectSchedulePeriod> { lastMinuteOnly, tomorrowsFirst } };
            // A period at 1439, the day's last minute, is chosen ahead of tomorrow's earlier
            // start.
            Assert.Equal(1439, lateToday.NextPeriod.StartTime);
        }

        #endregion

        #region Notifications

        [Fact]
        public void NotificationKindFollowsItsTypeAndSubtype()
        {
            // UserInvitation needs its subtype to tell site from hub invitations, while other
            // types need none and unknown ones fall back to General.
            Assert.Equal(NotificationType.SiteInvitation, new Notification { NType = "UserInvitation", NSubtype = "SiteAccessInvitation" }.NotificationType);
            Assert.Equal(NotificationType.HubInvitation, new Notification { NType = "UserInvitation", NSubtype = "HubAccessInvitation" }.NotificationType);
            Assert.Equal(NotificationType.UserInvitationResponse, new Notification { NType = "UserInvitationResponse" }.NotificationType);
            Assert.Equal(NotificationType.General, new Notification { NType = "ForgetMe" }.NotificationType);
        }

        [Fact]
        public void NotificationWithoutSiteIsReadWithEmptySiteId()
        {
            // A JSON null SiteId is read as Guid.Empty rather than failing.
            var notification = JsonConvert.DeserializeObject<Notification>("{\"Id\":\"n1\",\"SiteId\":null}");

            Assert.Equal(Guid.Empty, notification.SiteId);
        }

        #endregion
    }
}
