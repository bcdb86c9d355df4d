using System.Threading.Tasks;

namespace QuaraRia.Interfaces
{
    /// <summary>
    /// The feature toggles the API publishes (implemented by <c>QuaraRia.Services.FeatureTogglesService</c>).
    /// </summary>
    public interface IFeatureTogglesService
    {
        Task<EToggleStatus> GetStatusAsync(string feature);
        /// <summary>
        /// Reloads the toggles so that later GetStatusAsync calls see the new values.
        /// </summary>
        Task RefreshAsync();
    }
}
