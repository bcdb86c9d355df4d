using Prism.Navigation;
using Xamarin.Forms;

namespace MobileControls
{
    /// <summary>
    /// Start of the library's shared half.
    /// </summary>
    public static class MobileControls
    {
        /// <summary>
        /// Called by the app once its resources are loaded. The dialogs the library's models describe are pages of
        /// the app ("CommonDialog", "CommonContextDialog"), registered and navigated to by the app itself, and the
        /// converters and controls need no set-up, so nothing of the app or its navigation is kept here.
        /// </summary>
        public static void Init(Application app, INavigationService navigationService)
        {
        }
    }
}
