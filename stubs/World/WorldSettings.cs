// Stand-in support, not part of the app: what is around the phone (Wi-Fi networks, appliances in Bluetooth
// range, the QR image the camera sees, the location, the user the sign-in stand-in signs in), read from
// stubs/world.json or from the file named by QUARARIA_WORLD. The server stand-in's appliance catalogue reads
// the same file. QUARARIA_APPDATA names the phone's app-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace World
{
    public class WifiNetwork
    {
        public string Ssid { get; set; }
        public string Bssid { get; set; }
        public string Password { get; set; }
        public int Level { get; set; }
        public int Frequency { get; set; }
        public string Capabilities { get; set; }
    }

    public class Appliance
    {
        public string Id { get; set; }
        public string Pin { get; set; }
        public string BleName { get; set; }
        public string BleAddress { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public bool InRange { get; set; } = true;
    }

    public class GeoLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string TimeZone { get; set; }
    }

    public class WorldUser
    {
        public string ObjectId { get; set; }
        public string Email { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string PhoneNumber { get; set; }
        public string Country { get; set; }
    }

    public class WorldSettings
    {
        public List<WifiNetwork> WifiNetworks { get; set; } = new List<WifiNetwork>();
        public List<Appliance> Appliances { get; set; } = new List<Appliance>();
        public string QrImage { get; set; }
        public GeoLocation Location { get; set; } = new GeoLocation();
        public WorldUser User { get; set; } = new WorldUser();
        public List<WorldUser> OtherUsers { get; set; } = new List<WorldUser>();

        private static WorldSettings _current;

        /// <summary>
        /// Path of the world file: QUARARIA_WORLD, else stubs/world.json found upwards from the program.
        /// </summary>
        public static string FilePath
        {
            get
            {
                var fromEnv = Environment.GetEnvironmentVariable("QUARARIA_WORLD");
                if (!string.IsNullOrEmpty(fromEnv))
                {
                    return Path.GetFullPath(fromEnv);
                }
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                {
                    for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        var candidate = Path.Combine(dir.FullName, "stubs", "world.json");
                        if (File.Exists(candidate))
                        {
                            return candidate;
                        }
                    }
                }
                throw new FileNotFoundException("stubs/world.json not found; set QUARARIA_WORLD");
            }
        }

        public static WorldSettings Current
        {
            get
            {
                if (_current == null)
                {
                    _current = JsonConvert.DeserializeObject<WorldSettings>(File.ReadAllText(FilePath));
                }
                return _current;
            }
        }

        /// <summary>
        /// Resolves a path named in the world file (such as QrImage) against the world file's folder.
        /// </summary>
        public static string ResolvePath(string relative)
        {
            return Path.Combine(Path.GetDirectoryName(FilePath), relative);
        }

        /// <summary>
        /// The phone's app-data folder: QUARARIA_APPDATA, else QuaraRia under the user's local application data.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("QUARARIA_APPDATA");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuaraRia");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
