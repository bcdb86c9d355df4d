using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Model;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// The signed-in user and their country, kept in the user-account cache; null when none is kept.
    /// </summary>
    public static class Authentication
    {
        public static async Task<User> GetUserFromCache()
        {
            return await BlobCache.UserAccount.GetObject<User>(CacheKeys.CurrentUser).Catch(Observable.Return<User>(null));
        }

        public static async Task UpdateUserInCache(User user)
        {
            await BlobCache.UserAccount.InsertObject(CacheKeys.CurrentUser, user);
        }

        public static async Task<CountryListItem> GetUserCountryFromCache()
        {
            return await BlobCache.UserAccount.GetObject<CountryListItem>(CacheKeys.UserCountry).Catch(Observable.Return<CountryListItem>(null));
        }

        public static async Task UpdateUserCountryInCache(CountryListItem country)
        {
            await BlobCache.UserAccount.InsertObject(CacheKeys.UserCountry, country);
        }
    }
}
