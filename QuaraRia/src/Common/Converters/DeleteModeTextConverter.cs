/*
 * Converts notification text for a binding and blanks it while the NotificationsPage view model is
 * in delete mode. The single-value path passes a string through, and the multi-value path first
 * joins two bound values with a space. Both paths take the page itself as the converter parameter
 * and read its BindingContext at conversion time. So InDeleteMode is only seen when the binding
 * re-evaluates.
 */
using System;
using System.Globalization;
using QuaraRia.ViewModels;
using QuaraRia.Views;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class DeleteModeTextConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least two values. A null entry formats as empty, so "Alarm" and null give
            // "Alarm ".
            string stringValue = string.Format("{0} {1}", values[0], values[1]);

            if (parameter != null && parameter is NotificationsPage)
            {
                if (((NotificationsPage)parameter).BindingContext is NotificationsPageViewModel viewModel)
                {
                    if (viewModel.InDeleteMode)
                    {
                        return string.Empty;
                    }
                }
            }

            return stringValue;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value throws InvalidCastException, while null passes through as null.
            string stringValue = (string)value;

            if (parameter != null && parameter is NotificationsPage)
            {
                if (((NotificationsPage)parameter).BindingContext is NotificationsPageViewModel viewModel)
                {
                    if (viewModel.InDeleteMode)
                    {
                        return string.Empty;
                    }
                }
            }
            return stringValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
