// Stand-in for the QuaraRia cloud API: its database, held in memory. Requests run one at a time (Program's
// gate), so the collections need no locks. The appliance catalogue comes from the world settings.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace ApiServer
{
    /// <summary>
    /// A status code for the app (403 no member, 410 deleted, ...), turned into the response by Program.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }

    /// <summary>
    /// The server's state: users, sites, zones, appliances, schedules, notifications, push registrations.
    /// </summary>
    public static class State
    {
        #region Fields

        public const string Primary = "Primary";
        public const string Secondary = "Secondary";

        /// <summary>
        /// The default schedules every user sees (24 h Comfort, 24 h Away, 24 h Off).
        /// </summary>
        public static readonly Guid DefaultComfortSchedule = new Guid("2C280CEA-AF96-4C0B-9974-5D13B3EC5138");

        public static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public static readonly List<Site> Sites = new List<Site>();
        public static readonly List<DirectZone> Zones = new List<DirectZone>();
        public static readonly List<DirectSchedule> Schedules = new List<DirectSchedule>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        public static readonly Dictionary<string, (string UserId, string PnsHandle)> PushRegistrations = new Dictionary<string, (string UserId, string PnsHandle)>();
        public static readonly HashSet<Guid> Deleted = new HashSet<Guid>();
        public static readonly List<DirectAppliance> Appliances = World.WorldSettings.Current.Appliances
            .Select(a => new DirectAppliance
            {
                Id = a.Id,
                Pin = a.Pin,
                BLEIdentifier = a.BleName,
                ProductModelName = a.Model,
                SerialNumber = a.SerialNumber,
                FirmwareVersion = a.FirmwareVersion
            })
            .ToList();

        public static IConfiguration Config;

        #endregion

        #region Constructor

        static State()
        {
            // ScheduleMode numbers: 1 Eco, 2 Comfort, 3 Away, 4 Off.
            AddDefault(DefaultComfortSchedule, "24 h Comfort", 2);
            AddDefault(new Guid("D29C9A5C-2DE5-42BB-B977-AD8418D6317B"), "24 h Away", 3);
            AddDefault(new Guid("95799C85-8AC6-4053-9C86-6C778AF333D3"), "24 h Off", 4);
        }

        private static void AddDefault(Guid id, string name, short mode)
        {
            var schedule = new DirectSchedule { Id = id, ScheduleName = name, ScheduleDescription = name, IsDefault = true };
            for (short day = 0; day < 7; day++)
            {
                schedule.DirectSchedulePeriods.Add(new DirectSchedulePeriod { ScheduleId = id, DayOfWeek = day, StartTime = 0, Mode = mode });
            }
            Schedules.Add(schedule);
        }

        #endregion

        #region Lookups

        /// <summary>
        /// The registered user behind a token subject (404 when the user never registered or was deleted).
        /// </summary>
        public static User UserOf(string uid)
        {
            return Users.TryGetValue(uid, out var user) ? user : throw new ApiException(404, "User not registered");
        }

        /// <summary>
        /// A site the caller is a member of: 410 when it was deleted, 403 when the caller is no member.
        /// </summary>
        public static Site SiteOf(Guid siteId, string uid)
        {
            var site = Sites.FirstOrDefault(s => s.Id == siteId);
            if (site == null)
            {
                throw new ApiException(Deleted.Contains(siteId) ? 410 : 403, "Site not found");
            }
            if (RoleOf(site, uid) == null)
            {
                throw new ApiException(403, "Not a member of the site");
            }
            return site;
        }

        /// <summary>
        /// A site the caller owns; a member who is not the owner gets 403.
        /// </summary>
        public static Site OwnedSiteOf(Guid siteId, string uid)
        {
            var site = SiteOf(siteId, uid);
            return RoleOf(site, uid) == Primary ? site : throw new ApiException(403, "Not the owner of the site");
        }

        /// <summary>
        /// A zone of a site the caller is a member of (410 when the zone was deleted).
        /// </summary>
        public static DirectZone ZoneOf(Guid siteId, Guid zoneId, string uid)
        {
            SiteOf(siteId, uid);
            var zone = Zones.FirstOrDefault(z => z.Id == zoneId && z.SiteId == siteId);
            return zone ?? throw new ApiException(Deleted.Contains(zoneId) ? 410 : 404, "Zone not found");
        }

        /// <summary>
        /// A schedule of a site the caller is a member of (410 when it was deleted).
        /// </summary>
        public static DirectSchedule ScheduleOf(Guid siteId, Guid scheduleId, string uid)
        {
            SiteOf(siteId, uid);
            var schedule = Schedules.FirstOrDefault(s => s.Id == scheduleId && (s.SiteId == siteId || s.IsDefault));
            return schedule ?? throw new ApiException(Deleted.Contains(scheduleId) ? 410 : 404, "Schedule not found");
        }

        public static string RoleOf(Site site, string uid)
        {
            return site.Members.FirstOrDefault(m => m.UserId == uid)?.RoleName;
        }

        public static IEnumerable<Site> SitesOf(string uid)
        {
            return Sites.Where(s => RoleOf(s, uid) != null);
        }

        public static User UserByEmail(string email)
        {
            return Users.Values.FirstOrDefault(u => string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
        }

        public static List<T> Catalogue<T>(string section)
        {
            return Config.GetSection(section).Get<List<T>>() ?? new List<T>();
        }

        #endregion

        #region Views

        /// <summary>
        /// The site as the given member sees it.
        /// </summary>
        public static DirectSite ViewSite(Site site, string uid)
        {
            var timezone = Catalogue<Timezone>("Timezones").FirstOrDefault(t => t.Id == site.TimeZoneId?.ToString());
            var primary = site.Members.FirstOrDefault(m => m.RoleName == Primary);
            var hasAppliances = Appliances.Any(a => a.SiteId == site.Id);
            return new DirectSite
            {
                Id = site.Id,
                Name = site.Name,
                NumberOfZones = Zones.Count(z => z.SiteId == site.Id),
                ConnectionState = hasAppliances ? 2 : -2,
                TimeZoneId = site.TimeZoneId,
                Timezone = timezone?.DisplayName,
                TimeZoneName = timezone?.TimeZone,
                Latitude = site.Latitude,
                Longitude = site.Longitude,
                RoleName = RoleOf(site, uid),
                IsDefault = SitesOf(uid).First() == site,
                PrimaryUserEmail = primary == null ? null : Users.GetValueOrDefault(primary.UserId)?.EmailAddress
            };
        }

        public static List<DirectSite> ViewSites(string uid)
        {
            return SitesOf(uid).Select(s => ViewSite(s, uid)).ToList();
        }

        /// <summary>
        /// Fills what a zone carries when it is sent: its predefined zone, schedule and appliances. A timed
        /// override that has run out falls back to the schedule.
        /// </summary>
        public static DirectZone ViewZone(DirectZone zone)
        {
            var setting = zone.DirectZoneSetting;
            if (setting.CurrentMode % 3 == 0 && setting.OverrideDateTo < DateTime.UtcNow)
            {
                setting.CurrentMode = 0;
                setting.OverrideDateTo = null;
            }
            zone.PredefinedZone = Catalogue<PredefinedZone>("PredefinedZones").FirstOrDefault(p => p.Id == zone.PredefinedZoneId);
            setting.DirectSchedule = ViewSchedule(Schedules.First(s => s.Id == setting.ScheduleId));
            zone.DirectAppliances = Appliances.Where(a => a.ZoneId == zone.Id && a.SiteId == zone.SiteId).ToList();
            foreach (var appliance in zone.DirectAppliances)
            {
                appliance.ZoneName = zone.ZoneName;
            }
            return zone;
        }

        public static DirectSchedule ViewSchedule(DirectSchedule schedule)
        {
            schedule.SiteName = Sites.FirstOrDefault(s => s.Id == schedule.SiteId)?.Name;
            return schedule;
        }

        #endregion

        #region Changes

        /// <summary>
        /// Sends a new in-app notification.
        /// </summary>
        public static void Notify(string recipientId, User sender, Site site, string type, string subtype, string title, string content)
        {
            Notifications.Add(new Notification
            {
                Id = Guid.NewGuid().ToString(),
                RecipientId = recipientId,
                SenderId = sender.Id,
                SiteId = site.Id,
                CreatedOn = DateTime.UtcNow,
                NType = type,
                NSubtype = subtype,
                Title = title,
                Content = content,
                SenderFirstName = sender.FirstName,
                SenderLastName = sender.LastName
            });
        }

        /// <summary>
        /// Notifies a registered invitee of a site invitation.
        /// </summary>
        public static void NotifyInvitation(Site site, Invitation invitation)
        {
            var invitee = UserByEmail(invitation.Email);
            var sender = Users.GetValueOrDefault(invitation.InviterId);
            if (invitee != null && sender != null)
            {
                Notify(invitee.Id, sender, site, "UserInvitation", "SiteAccessInvitation", "Site invitation",
                    $"{sender.FirstName} {sender.LastName} has invited you to the site {site.Name}.");
            }
        }

        /// <summary>
        /// Removes a zone; the appliances still in it leave the site.
        /// </summary>
        public static void DeleteZone(DirectZone zone)
        {
            foreach (var appliance in Appliances.Where(a => a.ZoneId == zone.Id))
            {
                Release(appliance);
            }
            Zones.Remove(zone);
            Deleted.Add(zone.Id);
        }

        /// <summary>
        /// Removes a site with its zones, appliances, schedules, members and invitations.
        /// </summary>
        public static void DeleteSite(Site site)
        {
            foreach (var zone in Zones.Where(z => z.SiteId == site.Id).ToList())
            {
                DeleteZone(zone);
            }
            foreach (var schedule in Schedules.Where(s => s.SiteId == site.Id).ToList())
            {
                Schedules.Remove(schedule);
                Deleted.Add(schedule.Id);
            }
            Sites.Remove(site);
            Deleted.Add(site.Id);
        }

        /// <summary>
        /// Takes an appliance out of its site, so that it can be claimed again.
        /// </summary>
        public static void Release(DirectAppliance appliance)
        {
            appliance.SiteId = null;
            appliance.ZoneId = Guid.Empty;
            appliance.ZoneName = null;
            appliance.OwnerId = null;
            appliance.FriendlyName = null;
            appliance.InstallationDate = null;
            appliance.IsConnected = false;
        }

        #endregion
    }
}
