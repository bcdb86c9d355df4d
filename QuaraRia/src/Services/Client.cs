/*
 * Sends authenticated GET and POST requests to the configured API base URL and deserializes JSON
 * replies with Newtonsoft. Each call first gets a token through GetAuthenticationResult, except
 * the overload that is handed one. It then builds a fresh HttpClient, stamps it with the bearer
 * token and app/device headers via AddDefaultHeaders, and maps non-success status codes to
 * specific exceptions. Token errors that need interactive sign-in surface as TokenFetchException,
 * and transport errors from HttpClient surface as NoInternetException. The only state is the
 * injected configuration and authentication service.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using QuaraRia.Common.Utils;
using QuaraRia.Configuration;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace QuaraRia.Services
{
    public class Client : IClient
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IConfiguration _configuration;
        public Client(IConfiguration configuration, IAuthenticationService authenticationService)
        {
            _configuration = configuration;
            _authenticationService = authenticationService;
        }
        /// <summary>
        /// timeout is in milliseconds; the default 50000 is 50 seconds, the same value the other
        /// calls use as a fixed timeout.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            try
            {
                AuthenticationResult ar;
                try
                {
                    // Sign-in-required errors become TokenFetchException. Any other token error is
                    // wrapped in a plain Exception, whose type the outer
                    // WebException/HttpRequestException filter does not match, so it is not turned
                    // into NoInternetException.
                    ar = await GetAuthenticationResult();
                }
                catch (Exception e)
                {
                    if (e is MsalUiRequiredException || e is MsalThrottledUiRequiredException)
                    {
                        throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                    }

                    throw new Exception("Something went wrong getting token - possibly no internet. " + e.Message, e);
                }

                // A null result comes back from GetAuthenticationResult when the authentication
                // service returns no user.
                if (ar != null)
                {
                    // A new HttpClient per call lets AddDefaultHeaders add its headers without
                    // meeting ones left by an earlier request; client and request are disposed
                    // once the reply is read.
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout)})
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl))
                    {
                        await AddDefaultHeaders(client, ar);
                        using (HttpResponseMessage response = await client.SendAsync(request))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                // Non-success codes map to typed exceptions: 410 Gone to
                                // ItemNoLongerExistsException, 403 Forbidden to NoAccessException,
                                // and 504 Gateway Timeout to DeviceDidNotReplyException. Any other
                                // failing code throws a plain Exception carrying only the reason
                                // phrase, so the response body is discarded.
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone: throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case System.Net.HttpStatusCode.Forbidden: throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout: throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                    default: throw new Exception(response.ReasonPhrase);
                                }
                            }

                            string result = await response.Content.ReadAsStringAsync();
                            // The body is read as a string and deserialized into T with
                            // Newtonsoft's default settings.
                            var item = JsonConvert.DeserializeObject<T>(result);
                            return item;
                        }
                    }
                }
                else
                {
                    throw new Exception("Authentication result is null");
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Transport failures are reported as NoInternetException; the original exception
                // is not attached as the inner exception.
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Posts an already serialized JSON string and deserializes the JSON reply into T; token
        /// handling and status mapping match GetSecureAsync.
        /// </summary>
        public async Task<T> PostSecureAsync<T>(string apiUrl, string jString)
        {
            try
            {
                AuthenticationResult ar;
                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception e)
                {
                    if (e is MsalUiRequiredException || e is MsalThrottledUiRequiredException)
                    {
                        throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                    }

                    throw new Exception("Something went wrong getting token - possibly no internet. " + e.Message, e);
                }
                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    {
                        await AddDefaultHeaders(client, ar);
                        // The body goes out as UTF-8 with content type application/json, so
                        // jString must already hold JSON text.
                        StringContent content = new StringContent(jString, Encoding.UTF8, "application/json");
                        using (HttpResponseMessage response = await client.PostAsync(_configuration.ApiBaseUrl + apiUrl, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone: throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case System.Net.HttpStatusCode.Forbidden: throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout: throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                    default: throw new Exception(response.ReasonPhrase);
                                }
                            }

                            string result = await response.Content.ReadAsStringAsync();
                            var item = JsonConvert.DeserializeObject<T>(result);
                            return item;
                        }
                    }
                }
                else
                {
                    throw new Exception("Authentication result is null");
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception e)
            {
                // An exception thrown by the sibling catch above is not seen here. Only other
                // failures, including the token and status exceptions, are written to the console
                // and then rethrown unchanged.
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends the same request as PostSecureAsync but never reads the reply body; completing
        /// without an exception only means the status code was in the 2xx range.
        /// </summary>
        public async Task PostSecureAsyncNoRes(string apiUrl, string jString)
        {
            try
            {
                AuthenticationResult ar;
                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception e)
                {
                    if (e is MsalUiRequiredException || e is MsalThrottledUiRequiredException)
                    {
                        throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                    }

                    throw new Exception("Something went wrong getting token - possibly no internet. " + e.Message, e);
                }
                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    {
                        await AddDefaultHeaders(client, ar);
                        StringContent content = new StringContent(jString, Encoding.UTF8, "application/json");
                        using (HttpResponseMessage response = await client.PostAsync(_configuration.ApiBaseUrl + apiUrl, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone: throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case System.Net.HttpStatusCode.Forbidden: throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout: throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                    default: throw new Exception(response.ReasonPhrase);
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Authentication result is null");
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }
        
        /// <summary>
        /// Uses a token the caller already holds and skips GetAuthenticationResult, so no token
        /// error translation happens here; a null token throws a plain Exception.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false)
        {
            try
            {
                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl))
                    {
                        await AddDefaultHeaders(client, ar);
                        using (HttpResponseMessage response = await client.SendAsync(request))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone: throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case System.Net.HttpStatusCode.Forbidden: throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout: throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                    default: throw new Exception(response.ReasonPhrase);
                                }
                            }

                            string result = await response.Content.ReadAsStringAsync();
                            var item = JsonConvert.DeserializeObject<T>(result);
                            return item;
                        }
                    }
                }
                else
                {
                    throw new Exception("Authentication result is null");
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Tries the authentication service up to retry + 1 times. For retry = 2, a failure on
        /// attempts 0 or 1 that is not a sign-in-required error loops again, and a failure on
        /// attempt 2 is rethrown. A negative retry skips the loop and returns null.
        /// </summary>
        public async Task<AuthenticationResult> GetAuthenticationResult(int retry = 2)
        {
            AuthenticationResult result = null;
            for (int x = 0; x <= retry; x++)
            {
                try
                {
                    var user = await _authenticationService.AcquireToken(false);
                    // A null user yields a null result, which the request methods report as
                    // "Authentication result is null"; the break means a null user is not retried.
                    result = user?.AuthenticationResult;
                    break;
                }
                catch (Exception e)
                {
                    // Rethrows when this was the last attempt, when interactive sign-in is
                    // required, or when MSAL throttles the sign-in request; only other errors get
                    // another attempt.
                    if (!(x < retry && !(e is MsalUiRequiredException)) || e is MsalThrottledUiRequiredException)
                        throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the bearer token and the app/device headers sent with each request. It must run
        /// once per new HttpClient, because DefaultRequestHeaders.Add appends a second value rather
        /// than replacing an existing one.
        /// </summary>
        private async Task AddDefaultHeaders(HttpClient client, AuthenticationResult ar)
        {
            // The flag is "1" only when a cached user exists and AgreedToLogging is true; no
            // cached user or a failed read leaves "0".
            string logging_required_flag = "0";

            User user = await Authentication.GetUserFromCache();

            if (user != null)
            {
                try
                {
                    if (user.AgreedToLogging == true)
                    {
                        logging_required_flag = "1";
                    }
                }
                catch
                {
                    logging_required_flag = "0";
                }
            }
            
            string appVersion;
            try
            {
                // Each Xamarin.Essentials read is guarded, so a platform that cannot supply the
                // value sends "Unknown" instead of failing the request.
                appVersion = Xamarin.Essentials.AppInfo.VersionString;
            }
            catch
            {
                appVersion = "Unknown";
            }

            string deviceModel;
            try
            {
                deviceModel = Xamarin.Essentials.DeviceInfo.Model;
            }
            catch
            {
                deviceModel = "Unknown";
            }

            string deviceOSVersion;

            try
            {
                deviceOSVersion = Xamarin.Essentials.DeviceInfo.VersionString;
            }
            catch
            {
                deviceOSVersion = "Unknown";
            }


            string devicePlatform;
            try
            {
                devicePlatform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
            }
            catch
            {
                // If Essentials fails, the platform name comes from Xamarin.Forms'
                // RuntimePlatform, falling back to "Unknown" for anything other than iOS or
                // Android.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    devicePlatform = Xamarin.Forms.Device.iOS.ToString();
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
                    devicePlatform = Xamarin.Forms.Device.Android.ToString();
                }
                else
                {
                    devicePlatform = "Unknown";
                }
            }

            string deviceManufacturer;
            try
            {
                deviceManufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
            }
            catch
            {
                deviceManufacturer = "Unknown";
            }


            // ar must be non-null here; every caller checks it before calling.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ar.AccessToken);
            client.DefaultRequestHeaders.Add("app_name", "BrisaroWiFi");
            client.DefaultRequestHeaders.Add("api_version", "1.0");
            client.DefaultRequestHeaders.Add("app_version", appVersion);
            // Connection: close asks the server to close the connection after this response
            // instead of keeping it alive.
            client.DefaultRequestHeaders.Add("Connection", "close");
            client.DefaultRequestHeaders.Add("app_device_os", devicePlatform);
            client.DefaultRequestHeaders.Add("device_version", deviceOSVersion);
            client.DefaultRequestHeaders.Add("device_manufacturer", deviceManufacturer);
            client.DefaultRequestHeaders.Add("device_model", deviceModel);
            // The language header is the two-letter ISO code of the culture reported by the
            // platform's ILocalize service, for example "en" for English.
            client.DefaultRequestHeaders.Add("lang_code", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName);
            client.DefaultRequestHeaders.Add("country", App.UserCountry);
            client.DefaultRequestHeaders.Add("logging_required_flag", logging_required_flag);
        }

    }
}
