/*
 * Turns a locked flag into screen-reader help: unlocked gives double-tap-to-edit text, and locked
 * gives editing-not-permitted text.
 */
using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class LockedToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed bool; null or another type throws on unboxing.
            bool isLocked = (bool)value;
            if (!isLocked)
            {
                return ScreenReaderLanguageResources.DoubleTapToEdit;
            }

            return ScreenReaderLanguageResources.EditingNotPermitted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
