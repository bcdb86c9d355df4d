// Stand-in for Akavache's JsonSerializationMixin and RelativeTimeMixin (Akavache package, not served here):
// objects stored as JSON (Newtonsoft.Json) under a key, read back through observables.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Object operations on a cache.
    /// </summary>
    public static class JsonSerializationMixin
    {
        #region Methods

        /// <summary>
        /// Stores the value as JSON under the key, with its type, the time now and the optional expiry.
        /// </summary>
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            BlobStore.Of(blobCache).Insert(key, new BlobStore.Entry
            {
                Type = typeof(T).FullName,
                Json = JsonConvert.SerializeObject(value),
                CreatedAt = DateTimeOffset.Now,
                ExpiresAt = absoluteExpiration
            });
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// The value under the key; a missing or expired key errors with KeyNotFoundException.
        /// </summary>
        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            var entry = BlobStore.Of(blobCache).Get(key);
            if (entry == null)
            {
                return Observable.Throw<T>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
            }
            try
            {
                var settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind };
                switch (BlobCache.ForcedDateTimeKind)
                {
                    case DateTimeKind.Local:
                        settings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
                        break;
                    case DateTimeKind.Utc:
                        settings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                        break;
                    case DateTimeKind.Unspecified:
                        settings.DateTimeZoneHandling = DateTimeZoneHandling.Unspecified;
                        break;
                }
                return Observable.Return(JsonConvert.DeserializeObject<T>(entry.Json, settings));
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        /// <summary>
        /// Emits the cached value if there is one, then, when nothing is cached or the predicate says the cached
        /// value (by its creation time) is outdated, fetches a fresh value, stores it and emits it.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate = null)
        {
            return Observable.Defer(() =>
            {
                var entry = BlobStore.Of(blobCache).Get(key);
                var cached = entry == null ? Observable.Empty<T>() : blobCache.GetObject<T>(key).Catch(Observable.Empty<T>());
                if (entry != null && fetchPredicate != null && !fetchPredicate(entry.CreatedAt))
                {
                    return cached;
                }
                var fetched = Observable.FromAsync(fetchFunc).Do(value => blobCache.InsertObject(key, value));
                return cached.Concat(fetched);
            });
        }

        /// <summary>
        /// Removes the object under the key.
        /// </summary>
        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        /// <summary>
        /// Removes every object stored as type T.
        /// </summary>
        public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache)
        {
            return BlobStore.Of(blobCache).Remove(pair => pair.Value.Type == typeof(T).FullName);
        }

        #endregion
    }

    /// <summary>
    /// Object operations with an expiry relative to now.
    /// </summary>
    public static class RelativeTimeMixin
    {
        /// <summary>
        /// Stores the value as JSON under the key, expiring after the given time.
        /// </summary>
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, TimeSpan expiration)
        {
            return blobCache.InsertObject(key, value, DateTimeOffset.Now + expiration);
        }
    }
}
