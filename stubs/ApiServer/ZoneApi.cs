// Stand-in for the QuaraRia cloud API: zones with their settings, and the appliances of the factory catalogue
// (the world settings) as sites claim them. Commands to appliances only change the stored settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    /// <summary>
    /// The DirectZones and DirectAppliance endpoints.
    /// </summary>
    public static class ZoneApi
    {
        #region Mapping

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("/api").RequireAuthorization();
            api.MapGet("/DirectZones/GetZonesAndAppliancesForSiteId", (ClaimsPrincipal p, Guid siteId) => ZonesOf(siteId, p).Select(State.ViewZone).ToList());
            api.MapPost("/DirectZones/GetZone", (ClaimsPrincipal p, ZoneRequest r) => State.ViewZone(State.ZoneOf(r.SiteId, r.ZoneId, p.Uid())));
            api.MapPost("/DirectZones/CreateNewZone", CreateZone);
            api.MapPost("/DirectZones/UpdateZone", UpdateZone);
            api.MapPost("/DirectSite/DeleteZone", DeleteZone);
            api.MapPost("/DirectZones/UpdateZoneForAppliances", MoveAppliances);
            api.MapPost("/DirectZones/UpdateScheduleForZones", SetSchedule);
            api.MapPost("/DirectSite/UpdateSiteMode", (ClaimsPrincipal p, ZoneRequest r) => Command(r.SiteId, ZonesOf(r.SiteId, p), s => SetMode(s, r)));
            api.MapPost("/DirectZones/UpdateZoneMode", (ClaimsPrincipal p, ZoneRequest r) => Command(r, p, s => SetMode(s, r)));
            api.MapPost("/DirectZones/UpdateZoneComfortTemperature", (ClaimsPrincipal p, ZoneRequest r) => Command(r, p, s => s.ComfortTemp = Temperature(r)));
            api.MapPost("/DirectZones/UpdateZoneEcoTemperature", (ClaimsPrincipal p, ZoneRequest r) => Command(r, p, s => s.EcoTemp = Temperature(r)));
            api.MapPost("/DirectZones/UpdateZoneLock", (ClaimsPrincipal p, ZoneRequest r) => Command(r, p, s => s.LockStatus = r.LockStatus == 0 ? (short)0 : (short)1));

            api.MapPost("/DirectAppliance/VerifyApplianceIdAndCode", VerifyAppliance);
            api.MapPost("/DirectAppliance/AddAppliance", AddAppliance);
            api.MapPost("/DirectAppliance/UpdateAppliance", (ClaimsPrincipal p, DirectApplianceParameter r) => { ApplianceOf(r, p).FriendlyName = r.DirectAppliance.FriendlyName; });
            api.MapPost("/DirectAppliance/DeleteAppliance", (ClaimsPrincipal p, DirectApplianceParameter r) => { State.Release(ApplianceOf(r, p)); });
        }

        #endregion

        #region Zones

        /// <summary>
        /// The zones of a site the caller is a member of.
        /// </summary>
        private static List<DirectZone> ZonesOf(Guid siteId, ClaimsPrincipal p)
        {
            var site = State.SiteOf(siteId, p.Uid());
            return State.Zones.Where(z => z.SiteId == site.Id).ToList();
        }

        /// <summary>
        /// A new zone (Comfort 21, Eco 16, following 24 h Comfort); a site has one zone per predefined zone, so
        /// a second request for it (a retry) returns the first.
        /// </summary>
        private static DirectZone CreateZone(ClaimsPrincipal p, AddZoneRequest request)
        {
            var details = request.ZoneDetails;
            State.SiteOf(details.SiteId, p.Uid());
            var zone = State.Zones.FirstOrDefault(z => z.SiteId == details.SiteId && details.PredefinedZoneId != null && z.PredefinedZoneId == details.PredefinedZoneId);
            if (zone == null)
            {
                zone = new DirectZone
                {
                    Id = Guid.NewGuid(),
                    SiteId = details.SiteId,
                    DirectZoneSetting = new DirectZoneSetting { Id = Guid.NewGuid(), ComfortTemp = 21, EcoTemp = 16, ScheduleId = State.DefaultComfortSchedule }
                };
                Update(zone, details);
                State.Zones.Add(zone);
            }
            return State.ViewZone(zone);
        }

        private static IResult UpdateZone(ClaimsPrincipal p, AddEditDirectZone details)
        {
            Update(State.ZoneOf(details.SiteId, details.Id, p.Uid()), details);
            return Results.Ok();
        }

        private static void Update(DirectZone zone, AddEditDirectZone details)
        {
            zone.ZoneName = details.ZoneName;
            zone.Icon = details.Icon;
            zone.IconColor = details.IconColor;
            zone.PredefinedZoneId = details.PredefinedZoneId;
        }

        private static IResult DeleteZone(ClaimsPrincipal p, ZoneRequest request)
        {
            State.DeleteZone(State.ZoneOf(request.SiteId, request.Id, p.Uid()));
            return Results.Ok();
        }

        private static IResult MoveAppliances(ClaimsPrincipal p, UpdateZoneForAppliancesRequest request)
        {
            var zone = State.ZoneOf(request.SiteId, request.NewZoneId, p.Uid());
            foreach (var appliance in State.Appliances.Where(a => a.SiteId == zone.SiteId && request.ApplianceIds.Contains(a.Id)))
            {
                appliance.ZoneId = zone.Id;
            }
            return Results.Ok();
        }

        private static IResult SetSchedule(ClaimsPrincipal p, UpdateScheduleForZonesRequest request)
        {
            var uid = p.Uid();
            var schedule = State.ScheduleOf(request.SiteId, request.NewScheduleId, uid);
            foreach (var id in request.ZoneIds)
            {
                State.ZoneOf(request.SiteId, id, uid).DirectZoneSetting.ScheduleId = schedule.Id;
            }
            return Results.Ok();
        }

        /// <summary>
        /// Mode 0 follows the schedule; 1-9 are Away, Comfort, Eco, each "until the next schedule change",
        /// continuous, or until OverrideDateTo (3, 6, 9).
        /// </summary>
        private static void SetMode(DirectZoneSetting setting, ZoneRequest request)
        {
            if (request.Mode < 0 || request.Mode > 9)
            {
                throw new ApiException(400, "Unknown mode");
            }
            setting.CurrentMode = request.Mode;
            setting.OverrideDateTo = request.Mode > 0 && request.Mode % 3 == 0 ? request.OverrideDateTo : null;
        }

        private static short Temperature(ZoneRequest request)
        {
            return request.NewTemperature < 7 || request.NewTemperature > 30 ? throw new ApiException(400, "Temperature out of range") : request.NewTemperature;
        }

        private static DirectApplianceCommandResponse Command(ZoneRequest request, ClaimsPrincipal p, Action<DirectZoneSetting> change)
        {
            return Command(request.SiteId, new List<DirectZone> { State.ZoneOf(request.SiteId, request.ZoneId, p.Uid()) }, change);
        }

        /// <summary>
        /// Changes the zones' settings and answers, per appliance in them, as the appliances would.
        /// </summary>
        private static DirectApplianceCommandResponse Command(Guid siteId, List<DirectZone> zones, Action<DirectZoneSetting> change)
        {
            zones.ForEach(z => change(z.DirectZoneSetting));
            return new DirectApplianceCommandResponse
            {
                SiteId = siteId,
                DatabaseUpdated = true,
                DirectApplianceCommandResults = State.Appliances.Where(a => a.SiteId == siteId && zones.Any(z => z.Id == a.ZoneId))
                    .Select(a => new DirectApplianceCommandResult { ApplianceId = a.Id, Result = "OK", IsException = !a.IsConnected }).ToList()
            };
        }

        #endregion

        #region Appliances

        /// <summary>
        /// Checks ID and PIN against the catalogue: 0 wrong, 1 free, 2 already in this site, 3 in another of the
        /// caller's sites, 4 in someone else's site (the app offers to take it over).
        /// </summary>
        private static VerifyOrAddDirectApplianceResult VerifyAppliance(ClaimsPrincipal p, DirectApplianceParameter request)
        {
            var uid = p.Uid();
            State.SiteOf(request.SiteId, uid);
            var appliance = Find(request.Id, request.SecurityCode);
            return appliance == null
                ? new VerifyOrAddDirectApplianceResult()
                : new VerifyOrAddDirectApplianceResult { ResultCode = Claim(appliance, request.SiteId, uid), DirectAppliance = appliance.WithCode(request.SecurityCode) };
        }

        /// <summary>
        /// Checks again and assigns the appliance to the site and zone (taking it from its owner when asked).
        /// </summary>
        private static VerifyOrAddDirectApplianceResult AddAppliance(ClaimsPrincipal p, AddApplianceRequest request)
        {
            var uid = p.Uid();
            var zone = State.ZoneOf(request.SiteId, request.ZoneId, uid);
            var appliance = Find(request.Id, request.SecurityCode);
            if (appliance == null)
            {
                return new VerifyOrAddDirectApplianceResult();
            }
            var claim = Claim(appliance, request.SiteId, uid);
            var retried = claim == 2 && request.RetryCount > 0 && appliance.ZoneId == zone.Id;
            if (!retried && claim != 1 && !(claim == 4 && request.TakeOwnershipFromCurrentPrimaryUser))
            {
                return new VerifyOrAddDirectApplianceResult { ResultCode = claim };
            }
            appliance.SiteId = zone.SiteId;
            appliance.ZoneId = zone.Id;
            appliance.ZoneName = zone.ZoneName;
            appliance.FriendlyName = request.ApplianceFriendlyName;
            appliance.OwnerId = uid;
            appliance.InstallationDate = retried ? appliance.InstallationDate : DateTime.UtcNow;
            appliance.IsConnected = true;
            return new VerifyOrAddDirectApplianceResult { ResultCode = 1, DirectAppliance = appliance.WithCode(request.SecurityCode) };
        }

        private static DirectAppliance Find(string id, string pin)
        {
            return State.Appliances.FirstOrDefault(a => string.Equals(a.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase) && a.Pin == pin?.Trim());
        }

        private static int Claim(DirectAppliance appliance, Guid siteId, string uid)
        {
            if (appliance.SiteId == null)
            {
                return 1;
            }
            if (appliance.SiteId == siteId)
            {
                return 2;
            }
            return State.SitesOf(uid).Any(s => s.Id == appliance.SiteId) ? 3 : 4;
        }

        /// <summary>
        /// An appliance of a site the caller is a member of (410 when it is no longer there).
        /// </summary>
        private static DirectAppliance ApplianceOf(DirectApplianceParameter request, ClaimsPrincipal p)
        {
            State.SiteOf(request.SiteId, p.Uid());
            var appliance = State.Appliances.FirstOrDefault(a => a.Id == request.Id && a.SiteId == request.SiteId);
            return appliance ?? throw new ApiException(410, "Appliance no longer in the site");
        }

        #endregion
    }
}
