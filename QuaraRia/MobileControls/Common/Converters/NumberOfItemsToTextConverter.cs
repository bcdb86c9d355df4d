using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A count to "1 zone" / "3 zones": the number, then the word for one or for several.
    /// </summary>
    public class NumberOfItemsToTextConverter : IValueConverter
    {
        public string OneItemText { get; set; }

        public string MultiItemText { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as 0. Convert.ToInt32 rounds a fraction to even (2.5 gives 2) and throws
            // on text that is not a number.
            var count = System.Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture);
            // Only exactly 1 takes OneItemText, so 0 gives "0 zones".
            return $"{count} {(count == 1 ? OneItemText : MultiItemText)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
