using Microsoft.Identity.Client;

namespace QuaraRia.Model
{
    /// <summary>
    /// The signed-in user as the sign-in service and the API report it.
    /// </summary>
    public class UserContext
    {
        public AuthenticationResult AuthenticationResult { get; set; }
        /// <summary>
        /// Taken from the token's phone_number claim; null when the claim is absent.
        /// </summary>
        public string PhoneNumber { get; set; }
    }
}
