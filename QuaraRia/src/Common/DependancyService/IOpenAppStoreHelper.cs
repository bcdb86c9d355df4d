using System.Threading.Tasks;

namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// Opens the phone's app store.
    /// </summary>
    public interface IOpenAppStoreHelper
    {
        /// <summary>Opens this app's page in the store (to update it).</summary>
        Task Launch();

        /// <summary>Opens the store page of the app that replaces this one.</summary>
        Task OpenCapaConnect();
    }
}
