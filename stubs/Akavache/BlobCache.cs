// Stand-in for Akavache's BlobCache and Registrations (Akavache package, not served here): the app's three
// caches. LocalMachine and UserAccount persist as JSON files in the phone's app-data folder
// (World.WorldSettings.AppDataDirectory), so a restart keeps the session; InMemory lives in memory only.
using System;

namespace Akavache
{
    /// <summary>
    /// The global caches the app reads and writes.
    /// </summary>
    public static class BlobCache
    {
        #region Fields

        private static readonly Lazy<IBlobCache> _localMachine = new Lazy<IBlobCache>(() => new BlobStore("Akavache.LocalMachine.json"));
        private static readonly Lazy<IBlobCache> _userAccount = new Lazy<IBlobCache>(() => new BlobStore("Akavache.UserAccount.json"));
        private static readonly Lazy<IBlobCache> _inMemory = new Lazy<IBlobCache>(() => new BlobStore(null));

        #endregion

        #region Properties

        /// <summary>
        /// Cache for data that can be fetched again (sites, zones, schedules ...); kept in a file.
        /// </summary>
        public static IBlobCache LocalMachine => _localMachine.Value;

        /// <summary>
        /// Cache for the user's own data (the current user); kept in a file.
        /// </summary>
        public static IBlobCache UserAccount => _userAccount.Value;

        /// <summary>
        /// Cache that lives as long as the program.
        /// </summary>
        public static IBlobCache InMemory => _inMemory.Value;

        /// <summary>
        /// When set, every DateTime read back from a cache gets this kind.
        /// </summary>
        public static DateTimeKind? ForcedDateTimeKind { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the caches (loads the files of the persistent ones).
        /// </summary>
        public static void EnsureInitialized()
        {
            _ = LocalMachine;
            _ = UserAccount;
            _ = InMemory;
        }

        #endregion
    }

    /// <summary>
    /// Start-up registration of the caches.
    /// </summary>
    public static class Registrations
    {
        /// <summary>
        /// Starts the caches for the named application (the files are named by cache, not by application).
        /// </summary>
        public static void Start(string applicationName)
        {
            BlobCache.EnsureInitialized();
        }
    }
}
