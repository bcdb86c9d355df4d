using Xamarin.Forms;

namespace MobileControls.Controls
{
    /// <summary>
    /// A stack of views on a card with rounded top corners, filled with <see cref="FillColor"/>.
    /// </summary>
    public class RoundedCornerView : StackLayout
    {
        /// <summary>
        /// Defaults to white when it is neither set nor bound.
        /// </summary>
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(RoundedCornerView), Color.White);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }
    }
}
