// Stand-in for Azure AD B2C, the sign-in service MSAL talks to for the authority
// https://127.0.0.1:5443/tfp/<tenant>/<policy>/: authorize signs in the user of the world settings without a
// form (or the world user a login_hint names) and redirects to the app's loopback redirect URI with a code;
// token redeems the code (PKCE) or a refresh token for signed JWT id and access tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using World;

namespace ApiServer
{
    /// <summary>
    /// The B2C user flows (sign-up/sign-in, password reset, phone change) and their tokens.
    /// </summary>
    public static class SignIn
    {
        #region Fields

        /// <summary>
        /// An issued authorization code, redeemable once within five minutes.
        /// </summary>
        private class Grant
        {
            public WorldUser User;
            public string Policy;
            public string RedirectUri;
            public string Challenge;
            public string Nonce;
            public DateTime Expires;
        }

        private static readonly Dictionary<string, Grant> Codes = new Dictionary<string, Grant>();

        /// <summary>
        /// Refresh token → the sign-in it continues; it is refused once the sign-in is older than
        /// B2C:RefreshTokenLifetimeSeconds.
        /// </summary>
        private static readonly Dictionary<string, Grant> Sessions = new Dictionary<string, Grant>();

        public static SecurityKey Key;
        public static string Issuer;
        public static string ClientId;
        public static string ApiAudience;

        private static IConfigurationSection Settings => State.Config.GetSection("B2C");

        #endregion

        #region Endpoints

        public static void Map(WebApplication app)
        {
            var flow = app.MapGroup("/tfp/{tenant}/{policy}");
            flow.MapGet("/oauth2/v2.0/authorize", Authorize);
            flow.MapPost("/oauth2/v2.0/token", Token);
        }

        /// <summary>
        /// Signs in a user of the world settings for the policy and redirects back with code and state (or with
        /// the error, once the client and its redirect URI are known).
        /// </summary>
        private static IResult Authorize(string tenant, string policy, HttpRequest request)
        {
            var q = request.Query;
            if (!Uri.TryCreate(q["redirect_uri"], UriKind.Absolute, out var redirect) || redirect.Scheme != "http" || !redirect.IsLoopback || q["client_id"] != ClientId)
            {
                return Results.BadRequest("AADB2C90006: The redirect URI is not registered for the client.");
            }
            var error = CheckFlow(tenant, policy, q["client_id"]);
            if (error == null && (q["response_type"] != "code" || q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(q["code_challenge"])))
            {
                error = "AADB2C90055: The response type or the PKCE challenge is not supported.";
            }
            var state = Uri.EscapeDataString(q["state"].ToString());
            if (error != null)
            {
                return Results.Redirect($"{q["redirect_uri"]}?error=invalid_request&error_description={Uri.EscapeDataString(error)}&state={state}");
            }

            var world = WorldSettings.Current;
            string hint = q["login_hint"];
            var user = world.OtherUsers.Prepend(world.User).FirstOrDefault(u => string.Equals(u.Email, hint, StringComparison.OrdinalIgnoreCase)) ?? world.User;
            // The phone-change flow keeps the number the user enters on its page (setting B2C:NewPhoneNumber).
            if (Policy(policy) == "B2C_1_PhoneChange" && Settings["NewPhoneNumber"] != null)
            {
                user.PhoneNumber = Settings["NewPhoneNumber"];
            }
            var code = NewSecret();
            Codes[code] = new Grant
            {
                User = user,
                Policy = Policy(policy),
                RedirectUri = q["redirect_uri"],
                Challenge = q["code_challenge"],
                Nonce = q["nonce"],
                Expires = DateTime.UtcNow.AddMinutes(5)
            };
            return Results.Redirect($"{q["redirect_uri"]}?code={Uri.EscapeDataString(code)}&state={state}");
        }

        /// <summary>
        /// Redeems an authorization code (with its PKCE verifier) or a refresh token.
        /// </summary>
        private static IResult Token(string tenant, string policy, HttpRequest request)
        {
            var form = request.Form;
            var error = CheckFlow(tenant, policy, form["client_id"]);
            if (error != null)
            {
                return Refuse("invalid_request", error);
            }

            Grant grant;
            string refreshToken;
            if (form["grant_type"] == "authorization_code")
            {
                if (!Codes.Remove(form["code"].ToString(), out grant) || grant.Expires < DateTime.UtcNow || grant.RedirectUri != form["redirect_uri"]
                    || grant.Challenge != Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))))
                {
                    return Refuse("invalid_grant", "AADB2C90090: The provided JWE authorization code is invalid or expired.");
                }
                grant.Expires = DateTime.UtcNow.AddSeconds(Settings.GetValue<double>("RefreshTokenLifetimeSeconds"));
                refreshToken = NewSecret();
                Sessions[refreshToken] = grant;
            }
            else if (form["grant_type"] == "refresh_token")
            {
                refreshToken = form["refresh_token"];
                if (!Sessions.TryGetValue(refreshToken, out grant) || grant.Expires < DateTime.UtcNow)
                {
                    return Refuse("invalid_grant", "AADB2C90080: The provided grant has expired. Please re-authenticate and try again.");
                }
            }
            else
            {
                return Refuse("unsupported_grant_type", "AADB2C90086: The supplied grant_type is not supported.");
            }

            var lifetime = Settings.GetValue<int>("AccessTokenLifetimeSeconds");
            var clientInfo = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["uid"] = $"{grant.User.ObjectId}-{grant.Policy.ToLowerInvariant()}",
                ["utid"] = Settings["TenantId"]
            });
            return Results.Json(new Dictionary<string, object>
            {
                ["token_type"] = "Bearer",
                ["scope"] = form["scope"].ToString(),
                ["expires_in"] = lifetime,
                ["ext_expires_in"] = lifetime,
                ["access_token"] = CreateToken(grant, ApiAudience, lifetime, new Dictionary<string, object> { ["scp"] = "user_impersonation", ["azp"] = ClientId }),
                ["id_token"] = CreateToken(grant, ClientId, lifetime, grant.Nonce == null ? new Dictionary<string, object>() : new Dictionary<string, object> { ["nonce"] = grant.Nonce }),
                ["refresh_token"] = refreshToken,
                ["client_info"] = Base64Url(Encoding.UTF8.GetBytes(clientInfo))
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Checks the tenant, policy and client of a request; returns the B2C error text or null.
        /// </summary>
        private static string CheckFlow(string tenant, string policy, string clientId)
        {
            if (!string.Equals(tenant, Settings["Tenant"], StringComparison.OrdinalIgnoreCase) && tenant != Settings["TenantId"])
            {
                return "AADB2C90027: The tenant does not exist.";
            }
            if (Policy(policy) == null)
            {
                return $"AADB2C90008: The policy '{policy}' does not exist.";
            }
            return clientId == ClientId ? null : "AADB2C90018: The client id is not registered in the tenant.";
        }

        /// <summary>
        /// The configured policy name matching the path's (case-insensitive), or null.
        /// </summary>
        private static string Policy(string policy)
        {
            return Settings.GetSection("Policies").Get<string[]>().FirstOrDefault(p => string.Equals(p, policy, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A signed JWT for the signed-in world user with the B2C claims (oid, emails, names, phone, policy).
        /// </summary>
        private static string CreateToken(Grant grant, string audience, int lifetime, Dictionary<string, object> claims)
        {
            var user = grant.User;
            claims["oid"] = user.ObjectId;
            claims["sub"] = user.ObjectId;
            if (user.Email != null)
            {
                claims["emails"] = new[] { user.Email };
            }
            claims["given_name"] = user.GivenName;
            claims["family_name"] = user.Surname;
            claims["name"] = $"{user.GivenName} {user.Surname}";
            claims["country"] = user.Country;
            claims["phone_number"] = user.PhoneNumber;
            claims["tfp"] = grant.Policy;
            claims["ver"] = "1.0";
            var now = DateTime.UtcNow;
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = Issuer,
                Audience = audience,
                IssuedAt = now,
                NotBefore = now,
                Expires = now.AddSeconds(lifetime),
                Claims = claims,
                SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.RsaSha256)
            });
        }

        private static IResult Refuse(string error, string description)
        {
            return Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: 400);
        }

        private static string NewSecret()
        {
            return Base64Url(RandomNumberGenerator.GetBytes(32));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        #endregion
    }
}
