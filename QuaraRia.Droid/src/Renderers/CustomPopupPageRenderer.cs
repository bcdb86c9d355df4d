/*
 * Renders CustomPopupPage through Rg.Plugins.Popup's PopupPageRenderer and differs only in touch
 * dispatch.
 */
using System;

using Android.Content;
using Android.Views;

using Rg.Plugins.Popup.Droid.Renderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(QuaraRia.Controls.CustomPopupPage), typeof(QuaraRia.Droid.Renderers.CustomPopupPageRenderer))]

namespace QuaraRia.Droid.Renderers
{
    public class CustomPopupPageRenderer : PopupPageRenderer
    {
        public CustomPopupPageRenderer(Context context) : base(context) { }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                return base.DispatchTouchEvent(e);
            }
            catch (Exception)
            {
                // An exception thrown during the base dispatch is dropped, and the touch is
                // reported as not handled.
                return false;
            }
        }
    }
}
