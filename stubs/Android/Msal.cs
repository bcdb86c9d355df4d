// Stand-in for the Android-only part of MSAL (Microsoft.Identity.Client's net-android build, absent from the served
// netstandard2.0 build): AuthenticationContinuationHelper, which the head's activity calls with activity results.
using Android.App;
using Android.Content;

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        /// <summary>
        /// Hands an activity result to the interactive sign-in that waits for it. The served MSAL build finishes its
        /// interactive sign-ins itself (system browser to its own redirect), so none ever waits for an activity
        /// result.
        /// </summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
