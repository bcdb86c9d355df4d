/*
 * Mutable holder of the values that IConfiguration exposes read-only. Its public setters let the
 * JSON in config.json fill each property by name.
 */
namespace QuaraRia.Configuration
{
    /// <summary>
    /// The settings of config.json (embedded as QuaraRia.Configuration.config.json).
    /// </summary>
    public class Configuration : IConfiguration
    {
        public string ApiBaseUrl { get; set; }
        public string GuestApiBaseUrl { get; set; }
        public string AppCenterConfig { get; set; }
        public string EnvironmentOverlay { get; set; }
        public string B2CAuthorityBase { get; set; }
        public string B2CClientId { get; set; }
        public string B2CRedirectUri { get; set; }
        /// <summary>
        /// An array, so several API scopes can be requested together.
        /// </summary>
        public string[] B2CScopes { get; set; }
        public string B2CPolicySignUpSignIn { get; set; }
        public string B2CPolicyResetPassword { get; set; }
        public string B2CPolicyPhoneChange { get; set; }
    }
}
