/*
 * Carries three consent flags which, unlike EditProfileRequest's flag, cannot be null.
 */
namespace QuaraRia.Model
{
    public class UpdateUserPreferencesRequest
    {
        public bool AgreedToMarketing { get; set; }
        public bool AgreedToThirdPartyMarketing { get; set; }
        public bool AgreedToLogging { get; set; }
    }
}
