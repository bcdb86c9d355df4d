// Stand-in for Akavache's IBlobCache (Akavache package, not served here): the calls the app makes on a cache.
using System;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A key/value cache; each operation reports through an observable (errors as OnError).
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// Removes one key.
        /// </summary>
        IObservable<Unit> Invalidate(string key);

        /// <summary>
        /// Removes every key.
        /// </summary>
        IObservable<Unit> InvalidateAll();

        /// <summary>
        /// Writes pending changes to storage.
        /// </summary>
        IObservable<Unit> Flush();
    }
}
