// Stand-in for Akavache.Sqlite3's cache types, which the Android head only names (typeof) to keep them from the
// linker. The caches this stand-in serves are the JSON-file ones of BlobCache.
namespace Akavache.Sqlite3
{
    /// <summary>
    /// Empty here; Akavache.Sqlite3's class is a working IBlobCache.
    /// </summary>
    public class SQLitePersistentBlobCache
    {
    }

    public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache
    {
    }
}
