/*
 * Builds accessibility text by optionally running the value through another converter and putting
 * the parameter text before the result, separated by a space.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class SiteAccessibilityInvertConverter : IValueConverter
    {
        /// <summary>
        /// Optional inner converter; when it is null, the raw value is used as the converted text.
        /// </summary>
        public IValueConverter FirstConverter { get; set; }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object convertedValue = value;

            if(FirstConverter != null)
            {
                convertedValue = FirstConverter.Convert(value, targetType, parameter, culture);
            }

            if(convertedValue != null && parameter != null)
            {
                // For example, parameter "Status" and converted text "Online" give "Status
                // Online".
                return $"{parameter.ToString()} {convertedValue.ToString()}";
            } else
            {
                // With no parameter, or a null result from the inner converter, the original value
                // is returned rather than the inner converter's output.
                return value;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
