using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two colours.
    /// </summary>
    public class BooleanToColorConverter : BooleanToValueConverter<Color>
    {
        /// <summary>
        /// Both colours must be set where the converter is declared; nothing here gives them a
        /// value.
        /// </summary>
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        protected override Color TrueValue => TrueColor;

        protected override Color FalseValue => FalseColor;
    }
}
