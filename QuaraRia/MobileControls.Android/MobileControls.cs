using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using MobileControls.Common.Utils;
using Xamarin.Essentials;

namespace MobileControls.Android
{
    /// <summary>
    /// Start of the library's Android half: the permission requests of the shared half go to the activity.
    /// </summary>
    public static class MobileControls
    {
        #region Fields

        private const int PermissionRequestCode = 7001;
        private static readonly string[] LocationPermissions = { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };
        private static readonly string[] CameraPermissions = { "android.permission.CAMERA" };
        private static TaskCompletionSource<PermissionStatus> _answer;

        #endregion

        #region Methods

        /// <summary>
        /// Called by the main activity once created, on the main thread.
        /// </summary>
        public static void Init(Activity activity)
        {
            PermissionsExtension.RequestGroup = group => Request(activity, group == "Camera" ? CameraPermissions : LocationPermissions);
        }

        /// <summary>
        /// Called by the main activity with each answer of Android's permission dialog; completes this library's request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, Permission[] grantResults)
        {
            if (requestCode == PermissionRequestCode)
            {
                _answer?.TrySetResult(grantResults.Length > 0 && grantResults.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }

        /// <summary>
        /// Granted when the app holds every permission; otherwise Android's dialog asks the user, and the task ends with
        /// the answer the activity hands on.
        /// </summary>
        private static Task<PermissionStatus> Request(Activity activity, string[] permissions)
        {
            PermissionStatus Status() => permissions.All(p => activity.CheckSelfPermission(p) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

            if (Status() == PermissionStatus.Granted)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
            _answer = new TaskCompletionSource<PermissionStatus>();
            activity.RequestPermissions(permissions, PermissionRequestCode);
            return _answer.Task;
        }

        #endregion
    }
}
