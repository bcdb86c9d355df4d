/*
 * Checks GuestClient against an HttpListener on a loopback port chosen at run time, where a
 * background loop answers every request with a status picked by path and a JSON string body.
 * Successful bodies must be deserialised, and the 410, 403, 504 and 500 statuses must each surface
 * as a different exception type. The body depends on the app_name header, so the first assertion
 * also shows the client sends that header with the value the server compares against.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using QuaraRia.Model;
using QuaraRia.Services;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// How the guest client reads the API's answers, against a small HTTP server on 127.0.0.1.
    /// </summary>
    public class GuestClientTests
    {
        [Fact]
        public async Task ApiStatusesBecomeTheAppsExceptionsAndBodiesAreParsed()
        {
            // Points QUARARIA_APPDATA at a new, empty temporary directory before the client is
            // created.
            Environment.SetEnvironmentVariable("QUARARIA_APPDATA", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
            // Port 0 makes the system pick a free port; the probe is stopped at once so
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();

            using (var server = new HttpListener())
            {
                server.Prefixes.Add(baseUrl + "/");
                server.Start();
                _ = Task.Run(async () =>
                {
                    while (server.IsListening)
                    {
                        var context = await server.GetContextAsync();
                        var path = context.Request.Url.AbsolutePath;
                        // Paths map to statuses: /gone 410, /forbidden 403, /timeout 504, /broken
                        // 500, anything else 200.
                        context.Response.StatusCode = path == "/gone" ? 410 : path == "/forbidden" ? 403 : path == "/timeout" ? 504 : path == "/broken" ? 500 : 200;
                        // The body is a quoted JSON string, so reading it as string gives 1.2.0
                        // without the quotes.
                        var body = Encoding.UTF8.GetBytes(context.Request.Headers["app_name"] == "BrisaroWiFi" ? "\"1.2.0\"" : "\"no app name\"");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                var client = new GuestClient(new Configuration.Configuration { GuestApiBaseUrl = baseUrl });

                Assert.Equal("1.2.0", await client.GetSecureAsync<string>("/version"));
                // 410 Gone, 403 Forbidden, 504 Gateway Timeout and 500 each expect their own
                // exception type, with 500 expecting the general one.
                await Assert.ThrowsAsync<ItemNoLongerExistsException>(() => client.GetSecureAsync<string>("/gone"));
                await Assert.ThrowsAsync<NoAccessException>(() => client.GetSecureAsync<string>("/forbidden"));
                await Assert.ThrowsAsync<DeviceDidNotReplyException>(() => client.GetSecureAsync<string>("/timeout"));
                await Assert.ThrowsAsync<GeneralApiClientException>(() => client.GetSecureAsync<string>("/broken"));
            }
        }
    }
}
