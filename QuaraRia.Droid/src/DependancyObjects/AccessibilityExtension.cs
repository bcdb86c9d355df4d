/*
 * Reports whether Android's screen reader mode is on and speaks text through it; the assembly
 * attribute registers this class as Xamarin.Forms' implementation of IAccessibilityExtensions, so
 * shared code reaches it through DependencyService. Both methods get the AccessibilityManager from
 * the activity that the CrossCurrentActivity plugin tracks, so they need a current activity.
 * IsAccessibilityEnabled turns any failure into a logged false, while SendAccessibilityText lets
 * exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;

using QuaraRia.Common.DependancyService;

using MobileControls.Common.Utils;

using Android.Content;
using Android.Views.Accessibility;
using Android.Runtime;
using Android.AccessibilityServices;

[assembly: Xamarin.Forms.Dependency(typeof(QuaraRia.Droid.DependancyObjects.AccessibilityExtension))]

namespace QuaraRia.Droid.DependancyObjects
{
    public class AccessibilityExtension : IAccessibilityExtensions
    {

        public bool IsAccessibilityEnabled()
        {
            try
            {

                AccessibilityManager manager = (AccessibilityManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService("accessibility");
                var services = manager.GetEnabledAccessibilityServiceList((FeedbackFlags)(-1));

                // Both conditions must hold: touch exploration is the mode in which a screen
                // reader speaks whatever is under the finger.
                if (manager.IsEnabled && manager.IsTouchExplorationEnabled)
                {
                    Console.WriteLine("DROID voice over is active");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as no current activity yet, is reported as accessibility being
                // off.
                Logger.LogEvent("Error checking if voice over is active: " + ex.Message, "IsAccessibilityEnabled", typeof(AccessibilityExtension).ToString());
                return false;
            }
        }

        public Task SendAccessibilityText(string text)
        {
            AccessibilityManager manager = (AccessibilityManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService("accessibility");

            // Obtain takes an event from Android's pool; the Announcement type asks accessibility
            // services to speak the text without moving focus.
            AccessibilityEvent e = AccessibilityEvent.Obtain();
            e.EventType = EventTypes.Announcement;
            e.Text.Add(new Java.Lang.String(text));
            manager.SendAccessibilityEvent(e);
            
            // The event has already been sent by this point, so an already completed task is
            // returned.
            return Task.FromResult(true);
        }
    }
}
