// Stand-in for the QuaraRia cloud API: the Identity, FeatureToggles and Notification endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace ApiServer
{
    /// <summary>
    /// The caller's identity, app settings the server hands out, notifications and push registrations.
    /// </summary>
    public static class IdentityApi
    {
        #region Mapping

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/Identity/GetAppUrls", GetAppUrls);
            app.MapGet("/api/Identity/GetMinimumAppVersionByMobileAppName", GetMinimumAppVersion);

            var api = app.MapGroup("/api").RequireAuthorization();
            api.MapGet("/Identity/RegisterNewUserReturnHubsAndSites", Register);
            api.MapGet("/Identity/GetUserContext", (ClaimsPrincipal p) => State.Users.GetValueOrDefault(p.Uid()) ?? new User { NoDbRecord = true });
            api.MapPost("/Identity/AcceptTermsAndConditions", AcceptTerms);
            api.MapPost("/Identity/AddOrUpdateMobileAppUserRecord", RecordMobileApp);
            api.MapPost("/Identity/EditProfile", EditProfile);
            api.MapPost("/Identity/UpdatePhoneNumber", UpdatePhoneNumber);
            api.MapPost("/Identity/UpdateUserPreferences", UpdateUserPreferences);
            api.MapPost("/Identity/DeleteUser", DeleteUser);
            api.MapGet("/FeatureToggles/GetFeatureToggles", () => State.Catalogue<FeatureToggleGroup>("FeatureToggles"));

            api.MapGet("/Notification/GetNotifications", (ClaimsPrincipal p) => State.Notifications.Where(n => n.RecipientId == p.Uid()).ToList());
            api.MapGet("/Notification/GetUnreadInAppNotificationCount", (ClaimsPrincipal p) => State.Notifications.Count(n => n.RecipientId == p.Uid() && !n.IsRead));
            api.MapPost("/Notification/MarkNotificationAsRead", MarkNotificationAsRead);
            api.MapPost("/Notification/DeleteInAppNotification", (ClaimsPrincipal p, [FromBody] string id) => DeleteNotifications(p.Uid(), new List<string> { id }));
            api.MapPost("/Notification/DeleteInAppNotifications", (ClaimsPrincipal p, [FromBody] List<string> ids) => DeleteNotifications(p.Uid(), ids));
            api.MapPost("/Notification/RegisterForNotificationsAndGetRegistrationId", RegisterForNotifications);
            api.MapPost("/Notification/UnregisterFromNotificationsByRegistrationId", UnregisterFromNotifications);
        }

        /// <summary>
        /// The caller's id: the oid claim of the access token.
        /// </summary>
        public static string Uid(this ClaimsPrincipal principal)
        {
            return principal.FindFirst("oid").Value;
        }

        #endregion

        #region Identity

        /// <summary>
        /// Registers the caller on first sign-in (from the token's claims) and returns the user with their sites.
        /// </summary>
        private static LogonResult Register(ClaimsPrincipal p)
        {
            var uid = p.Uid();
            if (!State.Users.TryGetValue(uid, out var user))
            {
                user = new User
                {
                    Id = uid,
                    FirstName = p.FindFirst("given_name")?.Value,
                    LastName = p.FindFirst("family_name")?.Value,
                    EmailAddress = p.FindFirst("emails")?.Value,
                    PhoneNumber = p.FindFirst("phone_number")?.Value,
                    Country = p.FindFirst("country")?.Value,
                    IsActive = 1
                };
                // Accounts support has blocked (setting BlockedUsers: e-mail addresses) register as blocked (0).
                if (State.Config.GetSection("BlockedUsers").Get<string[]>()?.Contains(user.EmailAddress, StringComparer.OrdinalIgnoreCase) == true)
                {
                    user.IsActive = 0;
                }
                State.Users[uid] = user;
                foreach (var site in State.Sites)
                {
                    foreach (var invitation in site.Invitations.Where(i => string.Equals(i.Email, user.EmailAddress, StringComparison.OrdinalIgnoreCase)))
                    {
                        State.NotifyInvitation(site, invitation);
                    }
                }
            }
            return new LogonResult { User = user, Sites = State.ViewSites(uid) };
        }

        private static IResult AcceptTerms(ClaimsPrincipal p)
        {
            State.UserOf(p.Uid()).TermsAccepted = true;
            return Results.Ok();
        }

        private static IResult RecordMobileApp(ClaimsPrincipal p, HttpRequest request)
        {
            var record = State.UserOf(p.Uid()).MobileAppRecord;
            foreach (var header in new[] { "app_name", "app_version", "app_device_os", "device_version", "device_manufacturer", "device_model" })
            {
                record[header] = request.Headers[header];
            }
            return Results.Ok();
        }

        private static IResult EditProfile(ClaimsPrincipal p, EditProfileRequest request)
        {
            var user = State.UserOf(p.Uid());
            user.FirstName = request.FirstName;
            user.LastName = request.LastName;
            user.Country = request.Country;
            return Results.Ok();
        }

        private static UserContext UpdatePhoneNumber(ClaimsPrincipal p, [FromBody] string phoneNumber)
        {
            State.UserOf(p.Uid()).PhoneNumber = phoneNumber;
            return new UserContext { PhoneNumber = phoneNumber };
        }

        private static IResult UpdateUserPreferences(ClaimsPrincipal p, UpdateUserPreferencesRequest request)
        {
            var user = State.UserOf(p.Uid());
            user.AgreedToMarketing = request.AgreedToMarketing;
            user.AgreedToThirdPartyMarketing = request.AgreedToThirdPartyMarketing;
            user.AgreedToLogging = request.AgreedToLogging;
            return Results.Ok();
        }

        /// <summary>
        /// Deletes the caller with the sites they own and their memberships; 0 = deleted.
        /// </summary>
        private static int DeleteUser(ClaimsPrincipal p)
        {
            var uid = p.Uid();
            State.UserOf(uid);
            foreach (var site in State.SitesOf(uid).ToList())
            {
                if (State.RoleOf(site, uid) == State.Primary)
                {
                    State.DeleteSite(site);
                }
                site.Members.RemoveAll(m => m.UserId == uid);
            }
            State.Notifications.RemoveAll(n => n.RecipientId == uid);
            foreach (var registration in State.PushRegistrations.Where(r => r.Value.UserId == uid).ToList())
            {
                State.PushRegistrations.Remove(registration.Key);
            }
            State.Users.Remove(uid);
            return 0;
        }

        private static List<MobileAppUrl> GetAppUrls(IConfiguration config)
        {
            var appId = config.GetValue<int>("AppUrls:MobileAppId");
            return config.GetSection("AppUrls:Urls").GetChildren().Select(u => new MobileAppUrl { MobileAppId = appId, Name = u.Key, URL = u.Value }).ToList();
        }

        /// <summary>
        /// The minimum version of the app named by the app_name header, as a JSON string.
        /// </summary>
        private static IResult GetMinimumAppVersion(IConfiguration config, HttpRequest request)
        {
            var version = config[$"MinimumAppVersions:{request.Headers["app_name"]}"];
            return version == null ? Results.NotFound() : Results.Json(version);
        }

        #endregion

        #region Notifications

        private static IResult MarkNotificationAsRead(ClaimsPrincipal p, [FromBody] string id)
        {
            foreach (var notification in State.Notifications.Where(n => n.Id == id && n.RecipientId == p.Uid()))
            {
                notification.IsRead = true;
            }
            return Results.Ok();
        }

        private static IResult DeleteNotifications(string uid, List<string> ids)
        {
            State.Notifications.RemoveAll(n => n.RecipientId == uid && ids.Contains(n.Id));
            return Results.Ok();
        }

        /// <summary>
        /// Creates or updates the caller's push registration; returns its id as a JSON string.
        /// </summary>
        private static IResult RegisterForNotifications(ClaimsPrincipal p, RegisterNotificationRequest request)
        {
            var uid = p.Uid();
            var id = request.RegistrationId;
            if (string.IsNullOrEmpty(id) || !State.PushRegistrations.TryGetValue(id, out var existing) || existing.UserId != uid)
            {
                id = Guid.NewGuid().ToString();
            }
            State.PushRegistrations[id] = (uid, request.PnsHandle);
            return Results.Json(id);
        }

        /// <summary>
        /// Removes a push registration; the app reads the answer as an HttpResponseMessage, so the body is empty.
        /// </summary>
        private static IResult UnregisterFromNotifications(ClaimsPrincipal p, [FromBody] string id)
        {
            if (State.PushRegistrations.TryGetValue(id, out var existing) && existing.UserId == p.Uid())
            {
                State.PushRegistrations.Remove(id);
            }
            return Results.Ok();
        }

        #endregion
    }
}
