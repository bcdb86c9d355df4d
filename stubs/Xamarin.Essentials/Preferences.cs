// Stand-in for Xamarin.Essentials.Preferences (package not served here): the app's key/value settings, kept in
// Preferences.json in the phone's app-data folder (World.WorldSettings.AppDataDirectory).
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using World;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Settings that survive a restart.
    /// </summary>
    public static class Preferences
    {
        #region Fields

        private static readonly object _lock = new object();
        private static JObject _values;

        #endregion

        #region Methods

        public static string Get(string key, string defaultValue)
        {
            return Read(key, defaultValue);
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Read(key, defaultValue);
        }

        public static int Get(string key, int defaultValue)
        {
            return Read(key, defaultValue);
        }

        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        public static void Set(string key, bool value)
        {
            Write(key, value);
        }

        public static void Set(string key, int value)
        {
            Write(key, value);
        }

        private static string FilePath => Path.Combine(WorldSettings.AppDataDirectory, "Preferences.json");

        /// <summary>
        /// The stored settings, loaded from the file on first use.
        /// </summary>
        private static JObject Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(FilePath), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                        : new JObject();
                }
                return _values;
            }
        }

        private static T Read<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                var token = Values[key];
                return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
            }
        }

        private static void Write<T>(string key, T value)
        {
            lock (_lock)
            {
                // Null is kept as a JSON null, which Read turns back into the default, as
                // Xamarin.Essentials does by removing the key.
                Values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // Saved to the JSON file on every Set, not to Android SharedPreferences as in
                // Xamarin.Essentials.
                File.WriteAllText(FilePath, Values.ToString());
            }
        }

        #endregion
    }
}
