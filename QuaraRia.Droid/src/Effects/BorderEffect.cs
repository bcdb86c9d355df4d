/*
 * A Xamarin.Forms platform effect, exported under the id "QuaraRia.BorderEffect" (the resolution
 * group name plus the class name). It replaces the native control's background with a white
 * rounded rectangle that has a thin coloured stroke, and puts the saved background back when it is
 * detached. Errors go only to the console.
 */
using System;

using Android.Graphics.Drawables;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("QuaraRia")]
[assembly: ExportEffect(typeof(QuaraRia.Droid.Effects.BorderEffect), nameof(QuaraRia.Droid.Effects.BorderEffect))]

namespace QuaraRia.Droid.Effects
{
    public class BorderEffect : PlatformEffect
    {
        /// <summary>
        /// Captured in OnAttached so that OnDetached can restore it.
        /// </summary>
        private Drawable originalBackground;

        protected override void OnAttached()
        {
            try
            {
                originalBackground = Control.Background;

                var gradient = new GradientDrawable();
                gradient.SetShape(ShapeType.Rectangle);
                // The corner radius is 25 dp converted to pixels, but the stroke width of 2 is raw
                // pixels and does not scale with density.
                gradient.SetCornerRadius(getPixelSize(25));
                gradient.SetColor(Color.White.ToAndroid());
                gradient.SetStroke(2, Color.FromHex("#FFE03676").ToAndroid());
                Control.SetBackground(gradient);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        protected override void OnDetached()
        {
            try
            {
                Control.Background = originalBackground;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

		/// <summary>
		/// Converts dp to pixels and rounds to the nearest pixel by adding 0.5 before truncating:
		/// at density 2.75, 25 dp gives 68.75 + 0.5 = 69.25, which becomes 69.
		/// MainActivity.Instance must already be set.
		/// </summary>
		private int getPixelSize(int dp)
		{
			return (int)(0.5f + dp * QuaraRia.Droid.MainActivity.Instance.Resources.DisplayMetrics.Density);
		}
	}
}
