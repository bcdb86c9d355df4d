// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes (packages not
// served here): nothing is sent anywhere; starting and each change of a service's switch are written to the
// program's output (Console.Out). Microsoft.AppCenter.LogLevel is left out on purpose (it would clash with
// MSAL's LogLevel in App.xaml.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Entry point of the telemetry SDK.
    /// </summary>
    public static class AppCenter
    {
        #region Fields

        private static readonly Dictionary<string, bool> _enabled = new Dictionary<string, bool>();

        #endregion

        #region Methods

        /// <summary>
        /// Starts the given services (enabled).
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_enabled)
            {
                foreach (var service in services)
                {
                    _enabled[service.Name] = true;
                }
            }
            Console.Out.WriteLine($"[AppCenter] started: {string.Join(", ", services.Select(s => s.Name))}");
        }

        /// <summary>
        /// Switches a service on or off, reporting a change.
        /// </summary>
        internal static Task SetServiceEnabled(string service, bool enabled)
        {
            lock (_enabled)
            {
                if (!_enabled.TryGetValue(service, out var current) || current != enabled)
                {
                    _enabled[service] = enabled;
                    Console.Out.WriteLine($"[AppCenter] {service} {(enabled ? "enabled" : "disabled")}");
                }
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Usage analytics.
    /// </summary>
    public static class Analytics
    {
        public static Task SetEnabledAsync(bool enabled)
        {
            return AppCenter.SetServiceEnabled(nameof(Analytics), enabled);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Crash reports.
    /// </summary>
    public static class Crashes
    {
        public static Task SetEnabledAsync(bool enabled)
        {
            return AppCenter.SetServiceEnabled(nameof(Crashes), enabled);
        }
    }
}
