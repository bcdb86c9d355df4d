using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// An item's place (from 1) in the items of the list given as parameter; 0 when it is not there.
    /// </summary>
    public class PositionInListConverter : IValueConverter
    {
        /// <summary>
        /// IndexOf uses Equals, so the first duplicate wins. A missing list or ItemsSource gives 0,
        /// like an absent item. The source is enumerated on every call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ((parameter as ListView)?.ItemsSource?.Cast<object>().ToList().IndexOf(value) ?? -1) + 1;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
