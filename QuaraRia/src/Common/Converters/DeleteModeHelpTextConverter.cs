using System;
using System.Globalization;
using QuaraRia.Resx;
using QuaraRia.ViewModels;
using QuaraRia.Views;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Screen-reader hint of a notification row (parameter: the NotificationsPage): in delete mode what a double tap
    /// does to the row's selection, otherwise that it opens the notification.
    /// </summary>
    public class DeleteModeHelpTextConverter : SelectedToHelpTextConverter, IValueConverter
    {
        /// <summary>
        /// Implemented explicitly, so bindings reach this version while the plain Convert call
        /// below reaches the base class's selected/unselected hint.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The page's view model is read on every conversion. A missing page or a different
            // context falls back to the open hint.
            return (parameter as NotificationsPage)?.BindingContext is NotificationsPageViewModel viewModel && viewModel.InDeleteMode
                ? Convert(value, targetType, parameter, culture)
                : ScreenReaderLanguageResources.DoubleTapToOpenNotification;
        }
    }
}
