using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Essentials;

namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// Bluetooth work Plugin.BLE does not do: bonding (pairing) and the Bluetooth permission.
    /// </summary>
    public interface IBluetoothExtension
    {
        /// <summary>Bonds with the device; true when bonded.</summary>
        Task<bool> CreateBond(IDevice device);

        /// <summary>Forgets the bond with the device.</summary>
        void RemoveBond(IDevice device);

        /// <summary>Asks for the permission Bluetooth scans need.</summary>
        Task<PermissionStatus> RequestPermissionAsync();
    }
}
