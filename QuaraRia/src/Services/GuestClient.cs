/*
 * Sends GET, POST and DELETE calls to a guest web API whose base address comes from the injected
 * configuration. Each public method creates its own HttpClient with a timeout and calls
 * AddDefaultHeaders before sending. A non-success status becomes a typed exception, and response
 * bodies are deserialized from JSON with Newtonsoft. AddDefaultHeaders reads the cached user and
 * the device and app details through Xamarin.Essentials. The configuration is the only state kept
 * between calls.
 */
using MobileControls.Common.Utils;
using QuaraRia.Configuration;
using QuaraRia.Interfaces;
using QuaraRia.Common.Utils;
using QuaraRia.Model;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.Services
{
    public class GuestClient : IGuestClient
    {

        /// <summary>
        /// Supplies GuestApiBaseUrl, which each method joins to apiUrl by plain string
        /// concatenation, so slashes must be placed by the caller: base ".../api/" plus "rooms/5"
        /// gives ".../api/rooms/5".
        /// </summary>
        private readonly IConfiguration _configuration;

        public GuestClient(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The timeout is in milliseconds, so the default of 50000 waits 50 seconds. The result is
        /// the response body deserialized into T.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
           try
            {
                // When the timeout passes, HttpClient throws TaskCanceledException. It matches
                // neither exception type in the first catch, so the second catch logs it and
                // rethrows it unchanged.
                using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeout) })
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, _configuration.GuestApiBaseUrl + apiUrl))
                    {
                        // This must run before SendAsync, because the client's default headers are
                        // copied onto the request only when it is sent.
                        await AddDefaultHeaders(client);

                        using (var response = await client.SendAsync(request))
                        {
                            // Status mapping: 410 gives ItemNoLongerExistsException, 403 gives
                            // NoAccessException and 504 gives DeviceDidNotReplyException. Any
                            // other non-2xx code, such as 404, gives GeneralApiClientException.
                            // Each exception carries the reason phrase as its message.
                            if (response.IsSuccessStatusCode == false)
                            {
                                switch (response.StatusCode)
                                {
                                    case System.Net.HttpStatusCode.Gone:
                                        throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case System.Net.HttpStatusCode.Forbidden:
                                        throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout:
                                        throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                    default:
                                        throw new GeneralApiClientException(response.ReasonPhrase);
                                }
                            }

                            // This runs only for a 2xx status; every failing status has already
                            // thrown above.
                            string result = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(result);

                        }
                    }
                }

            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Wraps transport-level failures and appends the original message. The status
                // exceptions thrown above do not match this filter and reach the next catch
                // instead.
                throw new NoInternetException("Web exception - Could not contact API - No Internet: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Logs the message, then uses a bare throw so the caller receives the original
                // exception with its stack trace.
                Console.WriteLine(ex.Message);
                throw;
            }
            
        }

        /// <summary>
        /// The body is sent as the given string, which must already be serialized JSON. The timeout
        /// is fixed at 50 seconds. This method has no general catch, so a timeout or a status
        /// exception reaches the caller directly.
        /// </summary>
        public async Task<T> PostSecureAsync<T>(string apiUrl, string jstring)
        {

            try
            {
                using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    await AddDefaultHeaders(client);
                    // UTF-8 encoding with the media type "application/json".
                    var content = new StringContent(jstring, Encoding.UTF8, "application/json");

                    using (var response = await client.PostAsync(_configuration.GuestApiBaseUrl + apiUrl, content))
                    {
                        if (response.IsSuccessStatusCode == false)
                        {
                            switch (response.StatusCode)
                            {
                                case System.Net.HttpStatusCode.Gone:
                                    throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                case System.Net.HttpStatusCode.Forbidden:
                                    throw new NoAccessException(response.ReasonPhrase);
                                case HttpStatusCode.GatewayTimeout:
                                    throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                default:
                                    throw new GeneralApiClientException(response.ReasonPhrase);
                            }
                        }

                        string result = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Unlike the GET path, this message does not include the original exception text.
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Works like PostSecureAsync but never reads the response body. Success means the task
        /// completes without throwing.
        /// </summary>
        public async Task PostSecureAsyncNoRes(string apiUrl, string jstring)
        {

            try
            {
                using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    await AddDefaultHeaders(client);

                    var content = new StringContent(jstring, Encoding.UTF8, "application/json");

                    using (var response = await client.PostAsync(_configuration.GuestApiBaseUrl + apiUrl, content))
                    {
                        if (response.IsSuccessStatusCode == false)
                        {
                            switch (response.StatusCode)
                            {
                                case System.Net.HttpStatusCode.Gone:
                                    throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                case System.Net.HttpStatusCode.Forbidden:
                                    throw new NoAccessException(response.ReasonPhrase);
                                case HttpStatusCode.GatewayTimeout:
                                    throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                default:
                                    throw new GeneralApiClientException(response.ReasonPhrase);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Returns true on success. Every failing status throws, so false is never returned.
        /// </summary>
        public async Task<bool> DeleteSecureAsync(string apiUrl)
        {
            try
            {
                using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    await AddDefaultHeaders(client);
                    
                    using (var response = await client.DeleteAsync(_configuration.GuestApiBaseUrl + apiUrl))
                    {
                        if (response.IsSuccessStatusCode == false)
                        {
                            switch (response.StatusCode)
                            {
                                case System.Net.HttpStatusCode.Gone:
                                    throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                case System.Net.HttpStatusCode.Forbidden:
                                    throw new NoAccessException(response.ReasonPhrase);
                                case HttpStatusCode.GatewayTimeout:
                                    throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                default:
                                    throw new GeneralApiClientException(response.ReasonPhrase);
                            }
                        }

                        // The response body is ignored; only the status code is checked.
                        return true;
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
            
        }

        /// <summary>
        /// Adds nine default headers to the given client. Each device or app lookup sits in its own
        /// try block, so a platform API that fails sends "Unknown" instead of stopping the request.
        /// </summary>
        private async Task AddDefaultHeaders(HttpClient client)
        {
            // Stays "0" when no user is cached.
            string logging_required_flag = "0";
            User user = await Authentication.GetUserFromCache();
            if (user != null)
            {
                try
                {
                    // The flag becomes "1" only when the cached user has agreed to logging.
                    if(user.AgreedToLogging)
                    {
                        logging_required_flag = "1";
                    }
                    else
                    {
                        logging_required_flag = "0";
                    }
                }
                catch
                {
                    // If reading the user's property throws, the flag falls back to "0".
                    logging_required_flag = "0";
                }
            }

            string appVersion;

            try
            {
                // This is the app's version string as reported by Xamarin.Essentials.
                appVersion = AppInfo.VersionString;
            }
            catch
            {
                appVersion = "Unknown";
            }

            string deviceModel;

            try
            {
                deviceModel = DeviceInfo.Model;
            }
            catch
            {
                deviceModel = "Unknown";
            }

            string deviceOSVersion;

            try
            {
                deviceOSVersion = DeviceInfo.VersionString;
            }
            catch
            {
                deviceOSVersion = "Unknown";
            }

            string devicePlatform;

            try
            {
                // This is the Xamarin.Essentials platform name, such as "Android".
                devicePlatform = DeviceInfo.Platform.ToString();
            }
            catch
            {
                // This fallback uses the Xamarin.Forms runtime platform. Only iOS and Android get
                // a named value; any other platform sends "Unknown".
                if(Device.RuntimePlatform == "iOS")
                {
                    devicePlatform = Xamarin.Forms.Device.iOS.ToString();
                }
                else if(Device.RuntimePlatform == "Android")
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
                deviceManufacturer = DeviceInfo.Manufacturer;
            }
            catch
            {
                deviceManufacturer = "Unknown";
            }


            // Every request creates a new client, so these headers are added once per client.
            client.DefaultRequestHeaders.Add("app_name", "BrisaroWiFi");
            client.DefaultRequestHeaders.Add("api_version", "1.0");            
            client.DefaultRequestHeaders.Add("app_version", appVersion);
            // This asks the server to close the connection after the response instead of keeping
            // it open for reuse.
            client.DefaultRequestHeaders.Add("Connection", "close");
            client.DefaultRequestHeaders.Add("app_device_os", devicePlatform);
            client.DefaultRequestHeaders.Add("device_version", deviceOSVersion);
            client.DefaultRequestHeaders.Add("device_manufacturer", deviceManufacturer);
            client.DefaultRequestHeaders.Add("device_model", deviceModel);
            // The value is the "0" or "1" worked out from the cached user above.
            client.DefaultRequestHeaders.Add("logging_required_flag", logging_required_flag);

        }

    }
}
