using Android.Views;
using Plugin.CurrentActivity;
using QuaraRia.Common.DependancyService;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.WindowHelper))]

namespace QuaraRia.Droid.DependancyObjects
{
    /// <summary>
    /// The app's window (the current activity's): the status bar (shown unless the window is full screen) and the soft keyboard.
    /// </summary>
    public class WindowHelper : IStatusBarStyleManager, IKeyboardHelper
    {
        public void ShowStatusBar()
        {
            // Clearing the full-screen flag brings the status bar back.
            CrossCurrentActivity.Current.Activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }

        public void HideStatusBar()
        {
            // Affects only the current activity's window.
            CrossCurrentActivity.Current.Activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
        }

        public void HideKeyboard()
        {
            // This sets the window's input mode, not the state of a single field.
            CrossCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
        }
    }
}
