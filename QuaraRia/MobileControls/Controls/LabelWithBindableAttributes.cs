using Xamarin.Forms;

namespace MobileControls.Controls
{
    /// <summary>
    /// A label whose boldness can be bound (the Android renderer switches its typeface by <see cref="IsBold"/>).
    /// </summary>
    public class LabelWithBindableAttributes : Label
    {
        /// <summary>
        /// Defaults to false. A change shows on screen only through a renderer that reads this
        /// property.
        /// </summary>
        public static readonly BindableProperty IsBoldProperty = BindableProperty.Create(nameof(IsBold), typeof(bool), typeof(LabelWithBindableAttributes), false);

        public bool IsBold
        {
            get => (bool)GetValue(IsBoldProperty);
            set => SetValue(IsBoldProperty, value);
        }
    }
}
