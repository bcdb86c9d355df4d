using System.Threading.Tasks;

namespace QuaraRia.Interfaces
{
    /// <summary>
    /// Calls to the API that need no sign-in (implemented by <c>QuaraRia.Services.GuestClient</c>).
    /// </summary>
    public interface IGuestClient
    {
        /// <summary>
        /// Same signature as IClient.GetSecureAsync, defaults included.
        /// </summary>
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);
    }
}
