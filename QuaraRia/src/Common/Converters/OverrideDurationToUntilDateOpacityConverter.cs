/*
 * Gives full opacity when the bound override duration equals UntilDate and 0.3 for every other
 * duration.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class OverrideDurationToUntilDateOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; a boxed short or long throws on unboxing.
            int viewModel = (int)value;

            switch (viewModel)
            {
                case (int)OverrideDuration.UntilDate:
                    return 1;
                default:
                    return 0.3;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
