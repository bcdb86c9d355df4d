/*
 * Declares the API calls made with the user's sign-in, each returning a task: typed GET and POST
 * calls, a GET that takes an existing AuthenticationResult, and a POST whose reply carries no
 * value.
 */
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace QuaraRia.Interfaces
{
    /// <summary>
    /// Authenticated calls to the API (implemented by <c>QuaraRia.Services.Client</c>).
    /// </summary>
    public interface IClient
    {
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);
        Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false);
        Task<T> PostSecureAsync<T>(string apiUrl, string jString);
        Task PostSecureAsyncNoRes(string apiUrl, string jString);
    }
}
