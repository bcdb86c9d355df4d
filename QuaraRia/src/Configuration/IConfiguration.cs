namespace QuaraRia.Configuration
{
    /// <summary>
    /// The app's settings, read from the embedded config.json.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Read-only to consumers. The values come from the embedded file, so they are fixed when
        /// the app is built.
        /// </summary>
        string ApiBaseUrl { get; }
        string GuestApiBaseUrl { get; }
        string AppCenterConfig { get; }
        string EnvironmentOverlay { get; }

        /// <summary>
        /// The Azure AD B2C sign-in service: authority up to the tenant (the policy follows), client id,
        /// redirect URI, API scopes and the user flows (policies).
        /// </summary>
        string B2CAuthorityBase { get; }
        string B2CClientId { get; }
        string B2CRedirectUri { get; }
        string[] B2CScopes { get; }
        /// <summary>
        /// Each policy name is appended to B2CAuthorityBase to form that user flow's authority.
        /// </summary>
        string B2CPolicySignUpSignIn { get; }
        string B2CPolicyResetPassword { get; }
        string B2CPolicyPhoneChange { get; }
    }
}
