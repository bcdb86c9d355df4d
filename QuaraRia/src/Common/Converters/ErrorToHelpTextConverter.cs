/*
 * Turns a boolean error flag into screen-reader text: true gives the test-failed string and false
 * gives the test-passed string.
 */
using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ErrorToHelpTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so the bound value must be a bool; null or any other type throws.
            bool hasError = (bool) value;

            if (hasError)
            {
                return ScreenReaderLanguageResources.TestFailed;
            }
            else
            {
                return ScreenReaderLanguageResources.TestPassed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
