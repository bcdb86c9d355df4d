// Stand-in for Xamarin.Essentials.AppInfo and DeviceInfo (package not served here): the app's version from its
// assembly and the device described by this machine, reporting the Android platform.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The installed app.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// Version (major.minor.build) of the loaded assembly named QuaraRia, else of the entry assembly.
        /// </summary>
        public static string VersionString
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "QuaraRia") ?? Assembly.GetEntryAssembly();
                return app.GetName().Version.ToString(3);
            }
        }
    }

    /// <summary>
    /// The operating system family of the device.
    /// </summary>
    public readonly struct DevicePlatform
    {
        private readonly string _name;

        internal DevicePlatform(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// The device: this machine's name and OS version; the maker is unknown (Android's Build.UNKNOWN).
    /// </summary>
    public static class DeviceInfo
    {
        public static string Model => Environment.MachineName;

        public static string Manufacturer => "unknown";

        public static string VersionString => Version.ToString();

        public static Version Version => Environment.OSVersion.Version;

        public static DevicePlatform Platform => new DevicePlatform("Android");
    }
}
