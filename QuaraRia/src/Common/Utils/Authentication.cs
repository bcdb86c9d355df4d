using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Model;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// The signed-in user and the user's country, kept in the user-account cache.
    /// </summary>
    public static class Authentication
    {
        #region User

        /// <summary>The cached user; an empty user (no Id) when nobody is signed in.</summary>
        public static async Task<User> GetUserFromCache()
        {
            // A missing key or failed read is caught as null, then becomes an empty User, so
            // callers never receive null.
            return await BlobCache.UserAccount.GetObject<User>(CacheKeys.CurrentUser).Catch(Observable.Return<User>(null)) ?? new User();
        }

        public static async Task UpdateUserInCache(User user)
        {
            // Replaces any earlier user stored under the same key.
            await BlobCache.UserAccount.InsertObject(CacheKeys.CurrentUser, user);
        }

        #endregion

        #region Country

        /// <summary>The country the user chose; an empty item (no Name) when none was chosen.</summary>
        public static async Task<CountryListItem> GetUserCountryFromCache()
        {
            // Same pattern as the user: a failed read or missing entry becomes an empty item,
            // never null.
            return await BlobCache.UserAccount.GetObject<CountryListItem>(CacheKeys.UserCountry).Catch(Observable.Return<CountryListItem>(null)) ?? new CountryListItem();
        }

        public static async Task UpdateUserCountryInCache(CountryListItem country)
        {
            await BlobCache.UserAccount.InsertObject(CacheKeys.UserCountry, country);
            // The cache is written first, so App.UserCountry changes only after the insert
            // completes.
            App.UserCountry = country.Code;
        }

        /// <summary>Whether the user's country signs in through social accounts only (no password or phone number).</summary>
        public static async Task<bool> IsUserCountrySocialOnlyLogin()
        {
            var country = await GetUserCountryFromCache();
            // Refreshes App.UserCountry from the cache on every check.
            App.UserCountry = country.Code;
            // The Name check covers the empty item. Matching uses the country's name, not its
            // code.
            return country.Name != null && Constants.Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(country.Name);
        }

        #endregion
    }
}
