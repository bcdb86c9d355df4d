// Stand-in for Xamarin.CommunityToolkit (Xamarin.CommunityToolkit.Effects): the shadow a view casts, as attached
// properties (colour, blur radius, offset); nothing is drawn.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// The shadow settings of any view.
    /// </summary>
    public static class ShadowEffect
    {
        #region Attached properties

        /// <summary>
        /// Unlike the toolkit, no property-changed handler is set, so these values are only stored
        /// on the view and no shadow effect is added to its Effects.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);
        public static readonly BindableProperty RadiusProperty = BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), -1d);
        public static readonly BindableProperty OffsetXProperty = BindableProperty.CreateAttached("OffsetX", typeof(double), typeof(ShadowEffect), 0d);
        public static readonly BindableProperty OffsetYProperty = BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0d);

        #endregion

        #region Accessors

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);

        public static void SetRadius(BindableObject view, double value) => view.SetValue(RadiusProperty, value);

        public static double GetOffsetX(BindableObject view) => (double)view.GetValue(OffsetXProperty);

        public static void SetOffsetX(BindableObject view, double value) => view.SetValue(OffsetXProperty, value);

        public static double GetOffsetY(BindableObject view) => (double)view.GetValue(OffsetYProperty);

        public static void SetOffsetY(BindableObject view, double value) => view.SetValue(OffsetYProperty, value);

        #endregion
    }
}
