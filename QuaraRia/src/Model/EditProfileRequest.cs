/*
 * Carries the name, country and an optional, nullable contact-consent flag for a profile edit.
 */
namespace QuaraRia.Model
{
    public class EditProfileRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool? AgreedToBeContacted { get; set; }
        public string Country { get; set; }
    }
}
