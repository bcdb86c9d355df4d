/*
 * Keeps feature toggle groups in Akavache's per-user cache under the key "FeatureToggles" and
 * refreshes them from the API on request. Reads always come from the cache, so a failed refresh
 * leaves the last stored list in place, and a missing or unreadable entry reads as an empty list.
 * GetStatusAsync refreshes before every lookup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using MobileControls.Common.Utils;

namespace QuaraRia.Services
{
    public class FeatureTogglesService : IFeatureTogglesService
    {
        private readonly IAPIService _apiService;

        public FeatureTogglesService(IAPIService apiService)
        {
            _apiService = apiService;
        }

        public async Task<List<FeatureToggleGroup>> GetAsync(bool refresh = false)
        {
            if (refresh)
            {
                await RefreshAsync();
            }

            // Catch replaces any read error, including a missing key, with an empty list, so
            // callers never see a cache failure.
            List<FeatureToggleGroup> toggles = await BlobCache.UserAccount.GetObject<List<FeatureToggleGroup>>("FeatureToggles")
                .Catch(Observable.Return(new List<FeatureToggleGroup>()));
            return toggles;
        }

        public async Task RefreshAsync()
        {
            try
            {
                Logger.LogEvent("Getting feature toggles", "GetAsync");

                List<FeatureToggleGroup> featureToggleGroups = await _apiService.GetFeatureToggles();
                await BlobCache.UserAccount.InsertObject("FeatureToggles", featureToggleGroups);
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so callers cannot tell a failed refresh from a
                // successful one.
                Logger.LogException(ex, "GetAsync");
            }

        }

        public async Task<EToggleStatus> GetStatusAsync(string feature)
        {
            List<FeatureToggleGroup> toggles = await GetAsync(true);

            // Names match ignoring case under the current culture; when names are duplicated, the
            // first in the list wins.
            FeatureToggleGroup toggle = toggles.FirstOrDefault(a =>
                string.Equals(a.Name, feature, System.StringComparison.CurrentCultureIgnoreCase));

            // Unknown means no group matched; otherwise IsVisible true gives Active and false
            // gives Off.
            if (toggle == null)
            {
                return EToggleStatus.Unknown;
            }

            return toggle.IsVisible ? EToggleStatus.Active : EToggleStatus.Off;
        }

        public async Task UpdateWithToggles(IEnumerable<FeatureToggleGroup> toggles)
        {
            await BlobCache.UserAccount.InsertObject("FeatureToggles", toggles.ToList());
        }
    }
}
