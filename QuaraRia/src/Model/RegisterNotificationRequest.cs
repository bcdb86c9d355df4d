/*
 * Carries a RegistrationId and a PnsHandle for registering for notifications.
 */
namespace QuaraRia.Model
{
    public class RegisterNotificationRequest
    {
        public string RegistrationId { get; set; }
        public string PnsHandle { get; set; }
    }
}
