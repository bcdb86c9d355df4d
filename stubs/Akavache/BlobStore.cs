// Stand-in for Akavache's cache implementations (Akavache package, not served here): one store of entries,
// each with its JSON text, the type it was stored as, its creation time and optional expiry; a store with a
// file name writes the whole store to that file in the app-data folder after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;
using World;

namespace Akavache
{
    /// <summary>
    /// A cache kept in memory, and in a JSON file when it has one.
    /// </summary>
    internal class BlobStore : IBlobCache
    {
        #region Nested types

        /// <summary>
        /// One cached value.
        /// </summary>
        internal class Entry
        {
            public string Type { get; set; }
            public string Json { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
            public DateTimeOffset? ExpiresAt { get; set; }
        }

        #endregion

        #region Fields

        private readonly object _lock = new object();
        private readonly string _path;
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        #endregion

        #region Constructor

        /// <summary>
        /// Opens the store; with a file name it loads that file of the app-data folder if it exists.
        /// </summary>
        internal BlobStore(string fileName)
        {
            if (fileName != null)
            {
                _path = Path.Combine(WorldSettings.AppDataDirectory, fileName);
                if (File.Exists(_path))
                {
                    _entries = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(_path)) ?? _entries;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The store behind a cache of BlobCache.
        /// </summary>
        internal static BlobStore Of(IBlobCache cache)
        {
            return (BlobStore)cache;
        }

        /// <summary>
        /// Stores (or replaces) the entry under the key.
        /// </summary>
        internal void Insert(string key, Entry entry)
        {
            lock (_lock)
            {
                _entries[key] = entry;
                Save();
            }
        }

        /// <summary>
        /// The live entry under the key, or null when it is missing or expired (an expired one is dropped).
        /// </summary>
        internal Entry Get(string key)
        {
            lock (_lock)
            {
                if (!_entries.TryGetValue(key, out var entry))
                {
                    return null;
                }
                if (entry.ExpiresAt == null || entry.ExpiresAt > DateTimeOffset.Now)
                {
                    return entry;
                }
                _entries.Remove(key);
                Save();
                return null;
            }
        }

        /// <summary>
        /// Removes every entry that matches.
        /// </summary>
        internal IObservable<Unit> Remove(Func<KeyValuePair<string, Entry>, bool> match)
        {
            lock (_lock)
            {
                foreach (var key in _entries.Where(match).Select(pair => pair.Key).ToList())
                {
                    _entries.Remove(key);
                }
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Remove(pair => pair.Key == key);
        }

        public IObservable<Unit> InvalidateAll()
        {
            return Remove(pair => true);
        }

        public IObservable<Unit> Flush()
        {
            lock (_lock)
            {
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        private void Save()
        {
            if (_path != null)
            {
                File.WriteAllText(_path, JsonConvert.SerializeObject(_entries, Formatting.Indented));
            }
        }

        #endregion
    }
}
