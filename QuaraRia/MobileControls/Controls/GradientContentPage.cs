using Xamarin.Forms;

namespace MobileControls.Controls
{
    /// <summary>
    /// A page whose background runs from <see cref="StartColor"/> at the top to <see cref="EndColor"/> at the bottom.
    /// </summary>
    public class GradientContentPage : ContentPage
    {
        /// <summary>
        /// Both colours default to Color.Default and bind two-way unless a binding says otherwise,
        /// so a bound source receives changes made on the page.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientContentPage), Color.Default, BindingMode.TwoWay);
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientContentPage), Color.Default, BindingMode.TwoWay);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }
    }
}
