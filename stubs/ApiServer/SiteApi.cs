// Stand-in for the QuaraRia cloud API: sites, their users and invitations, schedules, the catalogues (time
// zones, predefined zones) and the voice-assistant readiness test.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    /// <summary>
    /// The DirectSite, DirectSchedule and Hubs endpoints.
    /// </summary>
    public static class SiteApi
    {
        #region Mapping

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("/api").RequireAuthorization();
            api.MapGet("/DirectSite/GetUserSites", (ClaimsPrincipal p) => State.ViewSites(p.Uid()));
            api.MapPost("/DirectSite/CreateNewSite", CreateSite);
            api.MapPost("/DirectSite/UpdateSite", UpdateSite);
            api.MapPost("/DirectSite/DeleteSite", DeleteSite);
            api.MapPost("/DirectSite/TransferOwnership", TransferOwnership);
            api.MapGet("/DirectSite/GetAllUsersForSites", GetAllUsersForSites);
            api.MapPost("/DirectSite/InviteUserToSite", InviteUser);
            api.MapPost("/DirectSite/RemoveUserFromSite", RemoveUser);
            api.MapPost("/DirectSite/AcceptRejectInvitationToSite", RespondToInvitation);
            api.MapGet("/Hubs/FetchTimezoneDetails", () => State.Catalogue<Timezone>("Timezones"));
            api.MapGet("/DirectSite/FetchPredefinedZones", () => State.Catalogue<PredefinedZone>("PredefinedZones"));
            api.MapGet("/DirectSite/RunVoiceReadinessTest", RunVoiceTest);
            api.MapPost("/DirectSite/ApplyChangesAndRerunVoiceTest", ApplyVoiceTestChanges);

            api.MapGet("/DirectSite/GetAllSchedulesForSites", GetAllSchedules);
            api.MapPost("/DirectSchedule/CreateSchedule", CreateSchedule);
            api.MapPost("/DirectSchedule/UpdateSchedulePeriods", UpdateSchedulePeriods);
            api.MapPost("/DirectSchedule/DeleteSchedule", DeleteSchedule);
            api.MapPost("/DirectSchedule/OverwriteSchedules", OverwriteSchedules);
        }

        #endregion

        #region Sites

        /// <summary>
        /// Creates a site owned by the caller; a retry returns the site the first try created.
        /// </summary>
        private static DirectSite CreateSite(ClaimsPrincipal p, AddSiteRequest request)
        {
            var uid = p.Uid();
            var details = RequireName(request.SiteDetails);
            State.UserOf(uid);
            var site = request.RetryCount > 0 ? State.SitesOf(uid).FirstOrDefault(s => s.Name == details.Name && State.RoleOf(s, uid) == State.Primary) : null;
            if (site == null)
            {
                site = new Site { Id = Guid.NewGuid() };
                site.Members.Add(new Member { UserId = uid, RoleName = State.Primary });
                State.Sites.Add(site);
                Update(site, details);
            }
            return State.ViewSite(site, uid);
        }

        private static IResult UpdateSite(ClaimsPrincipal p, AddEditDirectSite details)
        {
            Update(State.SiteOf(RequireName(details).Id, p.Uid()), details);
            return Results.Ok();
        }

        private static AddEditDirectSite RequireName(AddEditDirectSite details)
        {
            if (string.IsNullOrWhiteSpace(details?.Name))
            {
                throw new ApiException(400, "Site name missing");
            }
            return details;
        }

        private static void Update(Site site, AddEditDirectSite details)
        {
            site.Name = details.Name;
            site.TimeZoneId = details.TimeZoneId;
            site.Latitude = details.Latitude;
            site.Longitude = details.Longitude;
        }

        /// <summary>
        /// The owner deletes the site with everything in it; another member only leaves it.
        /// </summary>
        private static IResult DeleteSite(ClaimsPrincipal p, AddEditDirectSite request)
        {
            var uid = p.Uid();
            var site = State.SiteOf(request.Id, uid);
            if (State.RoleOf(site, uid) == State.Primary)
            {
                State.DeleteSite(site);
            }
            else
            {
                site.Members.RemoveAll(m => m.UserId == uid);
            }
            return Results.Ok();
        }

        /// <summary>
        /// Swaps the owner and a member; SiteTransferStatus 0 Success, 1 NotCurrentPrimary, 2 UserDoesNotExist.
        /// </summary>
        private static int TransferOwnership(ClaimsPrincipal p, TransferOwnershipRequest request)
        {
            var uid = p.Uid();
            var site = State.SiteOf(request.SiteId, uid);
            if (State.RoleOf(site, uid) != State.Primary)
            {
                return 1;
            }
            var target = site.Members.FirstOrDefault(m => m.UserId != uid && Guid.TryParse(m.UserId, out var id) && id == request.ToUserId);
            if (target == null)
            {
                return 2;
            }
            site.Members.First(m => m.UserId == uid).RoleName = State.Secondary;
            target.RoleName = State.Primary;
            return 0;
        }

        /// <summary>
        /// Members and pending invitations of every site of the caller.
        /// </summary>
        private static List<DirectSiteUser> GetAllUsersForSites(ClaimsPrincipal p)
        {
            var rows = new List<DirectSiteUser>();
            foreach (var site in State.SitesOf(p.Uid()))
            {
                foreach (var member in site.Members)
                {
                    var user = State.Users.GetValueOrDefault(member.UserId);
                    rows.Add(new DirectSiteUser { SiteId = site.Id, SiteName = site.Name, UserId = member.UserId, Email = user?.EmailAddress, FirstName = user?.FirstName, LastName = user?.LastName, RoleName = member.RoleName });
                }
                rows.AddRange(site.Invitations.Select(i => new DirectSiteUser { SiteId = site.Id, SiteName = site.Name, Email = i.Email, RoleName = State.Secondary, IsPendingInvitation = true }));
            }
            return rows;
        }

        /// <summary>
        /// The owner invites an email: 1 invited, 2 already pending, 3 already a member, 4 the caller's own, 0 error.
        /// </summary>
        private static int InviteUser(ClaimsPrincipal p, DirectSiteInvitation request)
        {
            var uid = p.Uid();
            var site = State.SiteOf(request.SiteId, uid);
            var email = request.EmailAddress?.Trim();
            if (State.RoleOf(site, uid) != State.Primary || string.IsNullOrEmpty(email))
            {
                return 0;
            }
            if (string.Equals(email, State.UserOf(uid).EmailAddress, StringComparison.OrdinalIgnoreCase))
            {
                return 4;
            }
            if (site.Members.Any(m => string.Equals(State.Users.GetValueOrDefault(m.UserId)?.EmailAddress, email, StringComparison.OrdinalIgnoreCase)))
            {
                return 3;
            }
            if (site.Invitations.Any(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)))
            {
                return 2;
            }
            var invitation = new Invitation { Email = email, InviterId = uid };
            site.Invitations.Add(invitation);
            State.NotifyInvitation(site, invitation);
            return 1;
        }

        /// <summary>
        /// The owner removes a member (by UserId) or a pending invitation (by Email).
        /// </summary>
        private static bool RemoveUser(ClaimsPrincipal p, DirectSiteUser request)
        {
            var site = State.OwnedSiteOf(request.SiteId, p.Uid());
            if (string.IsNullOrEmpty(request.UserId))
            {
                site.Invitations.RemoveAll(i => string.Equals(i.Email, request.Email, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                site.Members.RemoveAll(m => m.UserId == request.UserId && m.RoleName != State.Primary);
            }
            return true;
        }

        /// <summary>
        /// The invitee accepts or rejects: 1 done, 2 the invitation no longer exists, 3 already a member.
        /// </summary>
        private static int RespondToInvitation(ClaimsPrincipal p, DirectSiteInvitationResponse request)
        {
            var uid = p.Uid();
            var user = State.UserOf(uid);
            var site = State.Sites.FirstOrDefault(s => s.Id == request.SiteId);
            var invitation = site?.Invitations.FirstOrDefault(i => string.Equals(i.Email, user.EmailAddress, StringComparison.OrdinalIgnoreCase));
            if (invitation == null)
            {
                return site != null && State.RoleOf(site, uid) != null ? 3 : 2;
            }
            site.Invitations.Remove(invitation);
            if (State.RoleOf(site, uid) != null)
            {
                return 3;
            }
            if (request.InvitationAccepted)
            {
                site.Members.Add(new Member { UserId = uid, RoleName = State.Secondary });
            }
            var answer = request.InvitationAccepted ? "accepted" : "declined";
            State.Notify(invitation.InviterId, user, site, "UserInvitationResponse", request.InvitationAccepted ? "SiteAccessInvitationAccepted" : "SiteAccessInvitationRejected",
                $"Invitation {answer}", $"{user.FirstName} {user.LastName} has {answer} your invitation to the site {site.Name}.");
            return 1;
        }

        #endregion

        #region Voice test

        /// <summary>
        /// Per site a Site row (error when the name is not plain letters or not unique), then a Zone row per
        /// zone (error when it has no predefined zone or shares it). EVoiceTestRowType: 0 Site, 1 Zone.
        /// </summary>
        private static VoiceTestResponse RunVoiceTest(ClaimsPrincipal p)
        {
            var sites = State.SitesOf(p.Uid()).ToList();
            var rows = new List<VoiceTestResult>();
            foreach (var site in sites)
            {
                var zones = State.Zones.Where(z => z.SiteId == site.Id).ToList();
                rows.Add(new VoiceTestResult
                {
                    SiteId = site.Id,
                    SiteName = site.Name,
                    NumberOfZonesInSite = zones.Count,
                    TestRowType = 0,
                    IsError = !Regex.IsMatch(site.Name ?? "", "^[A-Za-z ]+$") || sites.Count(s => string.Equals(s.Name?.Trim(), site.Name?.Trim(), StringComparison.OrdinalIgnoreCase)) > 1
                });
                foreach (var zone in zones)
                {
                    var predefined = State.ViewZone(zone).PredefinedZone;
                    rows.Add(new VoiceTestResult
                    {
                        SiteId = site.Id,
                        SiteName = site.Name,
                        NumberOfZonesInSite = zones.Count,
                        ZoneId = zone.Id,
                        ZoneName = zone.ZoneName,
                        PredefinedZone = predefined,
                        TestRowType = 1,
                        IsError = predefined == null || zones.Count(z => z.PredefinedZoneId == zone.PredefinedZoneId) > 1
                    });
                }
            }
            return new VoiceTestResponse { NumberOfSites = sites.Count, VoiceTestResults = rows };
        }

        /// <summary>
        /// Renames sites and sets zones' predefined zones, then runs the test again.
        /// </summary>
        private static List<VoiceTestResult> ApplyVoiceTestChanges(ClaimsPrincipal p, List<VoiceTestChange> changes)
        {
            var uid = p.Uid();
            foreach (var change in changes)
            {
                if (change.TestRowType == 0 && !string.IsNullOrWhiteSpace(change.NewSiteName))
                {
                    State.SiteOf(change.SiteId, uid).Name = change.NewSiteName.Trim();
                }
                else if (change.TestRowType == 1 && change.NewPredefinedZone != null)
                {
                    var zone = State.ZoneOf(change.SiteId, change.ZoneId, uid);
                    zone.PredefinedZoneId = change.NewPredefinedZone.Id;
                    zone.ZoneName = change.NewPredefinedZone.Name;
                }
            }
            return RunVoiceTest(p).VoiceTestResults;
        }

        #endregion

        #region Schedules

        /// <summary>
        /// The default schedules and the schedules of the caller's sites.
        /// </summary>
        private static List<DirectSchedule> GetAllSchedules(ClaimsPrincipal p)
        {
            var siteIds = State.SitesOf(p.Uid()).Select(s => (Guid?)s.Id).ToList();
            return State.Schedules.Where(s => s.IsDefault || siteIds.Contains(s.SiteId)).Select(State.ViewSchedule).ToList();
        }

        /// <summary>
        /// A new schedule of the site, with the periods of the schedule it copies (else of 24 h Comfort).
        /// </summary>
        private static DirectSchedule CreateSchedule(ClaimsPrincipal p, AddScheduleRequest request)
        {
            var uid = p.Uid();
            var source = State.ScheduleOf(request.SiteId, request.CopyScheduleFromId == Guid.Empty ? State.DefaultComfortSchedule : request.CopyScheduleFromId, uid);
            if (string.IsNullOrWhiteSpace(request.ScheduleName))
            {
                throw new ApiException(400, "Schedule name missing");
            }
            var schedule = request.RetryCount > 0 ? State.Schedules.FirstOrDefault(s => s.SiteId == request.SiteId && s.ScheduleName == request.ScheduleName) : null;
            if (schedule == null)
            {
                schedule = new DirectSchedule { Id = Guid.NewGuid(), SiteId = request.SiteId, ScheduleName = request.ScheduleName, ScheduleDescription = request.ScheduleDescription };
                CopyPeriods(source.DirectSchedulePeriods, schedule);
                State.Schedules.Add(schedule);
            }
            return State.ViewSchedule(schedule);
        }

        private static IResult UpdateSchedulePeriods(ClaimsPrincipal p, UpdateSchedulePeriodsRequest request)
        {
            CopyPeriods(request.Periods, Editable(request.SiteId, request.ScheduleId, p.Uid()));
            return Results.Ok();
        }

        /// <summary>
        /// Deletes a schedule; the zones that followed it follow 24 h Comfort.
        /// </summary>
        private static IResult DeleteSchedule(ClaimsPrincipal p, DirectScheduleParameter request)
        {
            var schedule = Editable(request.SiteId, request.DirectScheduleId, p.Uid());
            foreach (var zone in State.Zones.Where(z => z.DirectZoneSetting.ScheduleId == schedule.Id))
            {
                zone.DirectZoneSetting.ScheduleId = State.DefaultComfortSchedule;
            }
            State.Schedules.Remove(schedule);
            State.Deleted.Add(schedule.Id);
            return Results.Ok();
        }

        private static IResult OverwriteSchedules(ClaimsPrincipal p, OverwriteSchedulesRequest request)
        {
            var uid = p.Uid();
            var source = State.ScheduleOf(request.SiteId, request.ScheduleId, uid);
            foreach (var id in request.ScheduleIdsToOverwrite)
            {
                CopyPeriods(source.DirectSchedulePeriods, Editable(request.SiteId, id, uid));
            }
            return Results.Ok();
        }

        /// <summary>
        /// A schedule of the site that may change (400 for the default, read-only ones).
        /// </summary>
        private static DirectSchedule Editable(Guid siteId, Guid scheduleId, string uid)
        {
            var schedule = State.ScheduleOf(siteId, scheduleId, uid);
            return schedule.IsDefault || schedule.IsReadOnly ? throw new ApiException(400, "Schedule is read-only") : schedule;
        }

        private static void CopyPeriods(IEnumerable<DirectSchedulePeriod> periods, DirectSchedule target)
        {
            target.DirectSchedulePeriods = periods.Select(x => new DirectSchedulePeriod { ScheduleId = target.Id, DayOfWeek = x.DayOfWeek, StartTime = x.StartTime, Mode = x.Mode })
                .OrderBy(x => x.DayOfWeek).ThenBy(x => x.StartTime).ToList();
        }

        #endregion
    }
}
