using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.OS;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.CurrentActivity;
using QuaraRia.Common.DependancyService;
using World;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.BluetoothExtension))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// Bonding with an appliance and the runtime permission Bluetooth LE needs. A device's native device is the
    /// Bluetooth device the radio found (here the simulated appliance).
    /// </summary>
    public class BluetoothExtension : IBluetoothExtension
    {
        /// <summary>
        /// Identifies this request among the permission results Android reports to the activity.
        /// </summary>
        private const int PermissionRequestCode = 7002;

        public Task<bool> CreateBond(IDevice device)
        {
            // NativeDevice must be a SimulatedAppliance here. Any other native device makes the
            // cast throw InvalidCastException.
            return Task.FromResult(((SimulatedAppliance)device.NativeDevice).CreateBond());
        }

        public void RemoveBond(IDevice device)
        {
            ((SimulatedAppliance)device.NativeDevice).RemoveBond();
        }

        /// <summary>
        /// Android 12 and later ask for "nearby devices" (scan and connect), earlier versions for the location.
        /// Android answers on the main thread before the check posted after the request runs.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var permissions = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? new[] { Android.Manifest.Permission.BluetoothScan, Android.Manifest.Permission.BluetoothConnect }
                : new[] { Android.Manifest.Permission.AccessFineLocation };
            // Every listed permission must be granted, and one missing permission reads as Denied.
            // Only Granted or Denied ever comes back.
            PermissionStatus Status() => permissions.All(p => activity.CheckSelfPermission(p) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

            if (Status() == PermissionStatus.Granted)
            {
                // If the permissions are already granted, this returns without showing a dialog.
                return Task.FromResult(PermissionStatus.Granted);
            }
            var answer = new TaskCompletionSource<PermissionStatus>();
            // RequestPermissions shows the system dialog asynchronously and returns at once.
            activity.RequestPermissions(permissions, PermissionRequestCode);
            Device.BeginInvokeOnMainThread(() => answer.SetResult(Status()));
            return answer.Task;
        }
    }
}
