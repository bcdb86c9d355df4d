/*
 * Returns true when the parameter's number appears in the bound collection of shorts, for use as a
 * visibility flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ListContainsToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be an ObservableCollection<short>. Another collection type throws
            // InvalidCastException, and a null list throws at Contains.
            ObservableCollection<short> intList = (ObservableCollection<short>)value;
            short intValue = System.Convert.ToInt16(parameter);

            return intList.Contains(intValue);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
