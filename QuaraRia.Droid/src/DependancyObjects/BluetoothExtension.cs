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
        private const int PermissionRequestCode = 7002;
        private static TaskCompletionSource<PermissionStatus> _answer;

        public Task<bool> CreateBond(IDevice device)
        {
            return Task.FromResult(((SimulatedAppliance)device.NativeDevice).CreateBond());
        }

        public void RemoveBond(IDevice device)
        {
            ((SimulatedAppliance)device.NativeDevice).RemoveBond();
        }

        /// <summary>
        /// Android 12 and later ask for "nearby devices" (scan and connect), earlier versions for the location.
        /// The task ends with Android's answer, which the main activity hands on.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var permissions = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? new[] { Android.Manifest.Permission.BluetoothScan, Android.Manifest.Permission.BluetoothConnect }
                : new[] { Android.Manifest.Permission.AccessFineLocation };
            PermissionStatus Status() => permissions.All(p => activity.CheckSelfPermission(p) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

            if (Status() == PermissionStatus.Granted)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
            _answer = new TaskCompletionSource<PermissionStatus>();
            activity.RequestPermissions(permissions, PermissionRequestCode);
            return _answer.Task;
        }

        /// <summary>
        /// Called by the main activity with each answer of Android's permission dialog; completes the request above.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, Permission[] grantResults)
        {
            if (requestCode == PermissionRequestCode)
            {
                _answer?.TrySetResult(grantResults.Length > 0 && grantResults.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }
    }
}
