using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using QuaraRia.Configuration;
using QuaraRia.Interfaces;
using QuaraRia.Model;

namespace QuaraRia.Services
{
    /// <summary>
    /// Signs the user up, in and out with Azure AD B2C through MSAL (the sign-up/sign-in, password-reset and
    /// phone-change user flows) and gets the access tokens of the API calls. MSAL's token cache is kept in a file
    /// in the app-data folder, so a restart keeps the session.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        #region Fields

        private readonly IConfiguration _configuration;
        private readonly IPublicClientApplication _app;
        /// <summary>
        /// SpecialFolderOption.Create makes the folder if it is missing, so the first cache write
        /// has somewhere to go.
        /// </summary>
        private readonly string _cacheFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "msal.cache");

        #endregion

        #region Constructor

        public AuthenticationService(IConfiguration configuration)
        {
            _configuration = configuration;
            // The sign-up/sign-in policy is the default authority; the other user flows override
            // it per call.
            _app = PublicClientApplicationBuilder.Create(configuration.B2CClientId)
                .WithB2CAuthority(Authority(configuration.B2CPolicySignUpSignIn))
                .WithRedirectUri(configuration.B2CRedirectUri)
                .Build();
            // Every MSAL cache access loads the file before and saves it after, so tokens survive
            // a restart.
            _app.UserTokenCache.SetBeforeAccess(ReadCache);
            _app.UserTokenCache.SetAfterAccess(WriteCache);
        }

        #endregion

        #region IAuthenticationService

        /// <summary>
        /// Signs the user up or in through the sign-up/sign-in user flow in the system browser.
        /// </summary>
        public Task<UserContext> SignInAsync()
        {
            return RunUserFlow(_configuration.B2CPolicySignUpSignIn);
        }

        /// <summary>
        /// The signed-in user's token from MSAL's cache (refreshed when it expires or when asked); throws
        /// MsalUiRequiredException when the user has to sign in again.
        /// </summary>
        public async Task<UserContext> AcquireToken(bool forceRefresh)
        {
            // Accounts are filtered by the sign-in policy. With none, the account is null and the
            // silent call throws MsalUiRequiredException.
            var accounts = await _app.GetAccountsAsync(_configuration.B2CPolicySignUpSignIn);
            var result = await _app.AcquireTokenSilent(_configuration.B2CScopes, accounts.FirstOrDefault())
                .WithForceRefresh(forceRefresh)
                .ExecuteAsync();
            return ToUserContext(result);
        }

        /// <summary>
        /// Lets the user set a new password through the password-reset user flow.
        /// </summary>
        public Task ResetPasswordAsync()
        {
            return RunUserFlow(_configuration.B2CPolicyResetPassword);
        }

        /// <summary>
        /// Lets the user change the phone number through the phone-change user flow; returns the new number.
        /// </summary>
        public Task<UserContext> ResetPhoneNumberAsync()
        {
            return RunUserFlow(_configuration.B2CPolicyPhoneChange);
        }

        /// <summary>
        /// Removes every signed-in account and its tokens from MSAL's cache.
        /// </summary>
        public async Task SignOutAsync()
        {
            // Clears only the local cache; no browser session is ended.
            foreach (var account in await _app.GetAccountsAsync())
            {
                await _app.RemoveAsync(account);
            }
        }

        #endregion

        #region Helpers

        private string Authority(string policy)
        {
            // The policy is appended directly, so the base must already end with a slash.
            return _configuration.B2CAuthorityBase + policy + "/";
        }

        /// <summary>
        /// Runs a user flow interactively in the system browser; a browser that cannot be opened is reported as
        /// SystemBrowserNotAvailableException.
        /// </summary>
        private async Task<UserContext> RunUserFlow(string policy)
        {
            try
            {
                var result = await _app.AcquireTokenInteractive(_configuration.B2CScopes)
                    .WithB2CAuthority(Authority(policy))
                    .WithParentActivityOrWindow(App.ParentActivityOrWindow)
                    .ExecuteAsync();
                return ToUserContext(result);
            }
            // MsalError.LinuxXdgOpen here; on the phone MSAL for Android reports "android_activity_not_found".
            catch (MsalClientException ex) when (ex.ErrorCode == MsalError.LinuxXdgOpen || ex.ErrorCode == "android_activity_not_found")
            {
                throw new SystemBrowserNotAvailableException(ex.Message);
            }
        }

        private static UserContext ToUserContext(AuthenticationResult result)
        {
            // PhoneNumber stays null when the token carries no phone_number claim.
            return new UserContext
            {
                AuthenticationResult = result,
                PhoneNumber = result.ClaimsPrincipal?.FindFirst("phone_number")?.Value
            };
        }

        private void ReadCache(TokenCacheNotificationArgs args)
        {
            // With no file yet (first run), MSAL starts from an empty cache.
            if (File.Exists(_cacheFile))
            {
                args.TokenCache.DeserializeMsalV3(File.ReadAllBytes(_cacheFile));
            }
        }

        private void WriteCache(TokenCacheNotificationArgs args)
        {
            // Writes only when MSAL changed the cache, so a plain token lookup costs no file
            // write.
            if (args.HasStateChanged)
            {
                // The whole serialized cache replaces the file each time.
                File.WriteAllBytes(_cacheFile, args.TokenCache.SerializeMsalV3());
            }
        }

        #endregion
    }
}
