using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MobileControls.Common.Utils
{
    /// <summary>
    /// Asks the user for a runtime permission when the app does not hold it yet, through the platform's own
    /// permission dialog (set by the platform half's Init).
    /// </summary>
    public static class PermissionsExtension
    {
        #region Properties

        /// <summary>The platform's request for a permission group ("Location" or "Camera"), answered with the result.</summary>
        internal static Func<string, Task<PermissionStatus>> RequestGroup { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The location permission; the platform dialog is the only explanation shown, so
        /// <paramref name="showRationale"/> asks for nothing more.
        /// </summary>
        public static Task<PermissionStatus> CheckAndRequestLocationPermission(bool showRationale = false)
        {
            // RequestGroup must be set by the platform's Init before any request, because it is
            // called without a check.
            return RequestGroup("Location");
        }

        /// <summary>The camera permission (for the QR code scanner).</summary>
        public static Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            // The group names must match the ones the platform's RequestGroup expects.
            return RequestGroup("Camera");
        }

        #endregion
    }
}
