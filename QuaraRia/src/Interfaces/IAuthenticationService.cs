using System.Threading.Tasks;
using QuaraRia.Model;

namespace QuaraRia.Interfaces
{
    /// <summary>
    /// The sign-in service (Azure AD B2C through MSAL).
    /// </summary>
    public interface IAuthenticationService
    {
        Task<UserContext> SignInAsync();
        /// <summary>
        /// forceRefresh true asks for a new token even when the cached one is still valid.
        /// </summary>
        Task<UserContext> AcquireToken(bool forceRefresh);
        Task ResetPasswordAsync();
        Task<UserContext> ResetPhoneNumberAsync();
        Task SignOutAsync();
    }
}
