// Stand-in for Rg.Plugins.Popup's Android half: Popup.Init and Popup.SendBackPressed, which the head's activity calls,
// and the popup page renderer (Rg.Plugins.Popup.Droid.Renderers) the head derives from. Nothing is drawn here, so
// no renderer is created.
using System;
using System.Linq;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Ties the popup layer to the activity's window. Popups here are the stack of PopupNavigation and are not
        /// drawn, so there is nothing to tie.
        /// </summary>
        public static void Init(Context context)
        {
        }

        /// <summary>
        /// The back key: with a popup open it goes to the top popup, which closes unless it handles the key (true is
        /// returned); with none open the activity's own handling runs (false is returned).
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!popup.SendBackButtonPressed())
            {
                PopupNavigation.Instance.RemovePageAsync(popup);
            }
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Droid.Renderers
{
    public class PopupPageRenderer : PageRenderer
    {
        public PopupPageRenderer(Context context)
            : base(context)
        {
        }
    }
}
