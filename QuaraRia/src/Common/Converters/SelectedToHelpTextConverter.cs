using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Screen-reader hint of a selectable row: what a double tap does given whether the row is selected.
    /// </summary>
    public class SelectedToHelpTextConverter : IValueConverter
    {
        /// <summary>
        /// Public, so DeleteModeHelpTextConverter's explicit implementation can call it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a bool, null included, counts as unselected.
            return value is bool selected && selected ? ScreenReaderLanguageResources.DoubleTapToUnselect : ScreenReaderLanguageResources.DoubleTapToSelect;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
