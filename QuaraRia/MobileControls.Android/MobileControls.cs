using System.Linq;
using System.Threading;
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

        #endregion

        #region Methods

        /// <summary>
        /// Called by the main activity once created, on the main thread.
        /// </summary>
        public static void Init(Activity activity)
        {
            // Init runs on the main thread, so this captures that thread's context. Request posts
            // to it whichever thread calls it.
            var mainThread = SynchronizationContext.Current;
            // Any group other than "Camera" asks for the location permissions.
            PermissionsExtension.RequestGroup = group => Request(activity, mainThread, group == "Camera" ? CameraPermissions : LocationPermissions);
        }

        /// <summary>
        /// Granted when the app holds every permission; otherwise Android's dialog asks the user, whose answer reaches
        /// the main thread ahead of the check posted after the request.
        /// </summary>
        private static Task<PermissionStatus> Request(Activity activity, SynchronizationContext mainThread, string[] permissions)
        {
            PermissionStatus Status() => permissions.All(p => activity.CheckSelfPermission(p) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

            // Already granted returns a completed task, and no dialog is shown.
            if (Status() == PermissionStatus.Granted)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
            var answer = new TaskCompletionSource<PermissionStatus>();
            activity.RequestPermissions(permissions, PermissionRequestCode);
            mainThread.Post(_ => answer.SetResult(Status()), null);
            return answer.Task;
        }

        #endregion
    }
}
