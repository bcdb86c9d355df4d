using Xamarin.Forms;

namespace MobileControls.Controls
{
    /// <summary>
    /// A label drawn at <see cref="StaticSize"/> whatever the phone's font scale (the Android renderer reads it).
    /// </summary>
    public class StaticLabel : Label
    {
        /// <summary>
        /// Defaults to 14 when it is neither set nor bound.
        /// </summary>
        public static readonly BindableProperty StaticSizeProperty = BindableProperty.Create(nameof(StaticSize), typeof(double), typeof(StaticLabel), 14d);

        public double StaticSize
        {
            get => (double)GetValue(StaticSizeProperty);
            set => SetValue(StaticSizeProperty, value);
        }
    }
}
