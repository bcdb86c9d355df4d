// Stand-in for Acr.UserDialogs' Android half: UserDialogs.Init, which the Android head calls with its activity.
using Android.App;

namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        /// <summary>
        /// Ties the dialogs to the activity whose window shows them. Here the dialogs are written to the program's
        /// output instead of a window, so there is nothing to tie.
        /// </summary>
        public static void Init(Activity activity)
        {
        }
    }
}
