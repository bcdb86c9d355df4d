using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// The bound values as texts for the binding's format, the first one headed by the parameter ("Period" 2).
    /// </summary>
    public class MultiStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Only the first value gets the parameter and a space in front, and nulls become empty
        /// text. E.g. "Period" with 2 and 3 gives "Period 2" and "3".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Select((v, i) => (i == 0 && parameter != null ? parameter + " " : string.Empty) + v).ToArray<object>();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
