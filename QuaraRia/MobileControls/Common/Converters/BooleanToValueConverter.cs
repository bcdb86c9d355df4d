using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two values (no value counts as false); the parameter "True" negates the flag first.
    /// </summary>
    public abstract class BooleanToValueConverter<T> : IValueConverter
    {
        protected abstract T TrueValue { get; }

        protected abstract T FalseValue { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // bool.TryParse ignores case, so "true" also negates; any other parameter, or none,
            // leaves the flag as it is.
            var negate = bool.TryParse(parameter?.ToString(), out var parsed) && parsed;
            // != on two bools is exclusive or: true with "True" gives FalseValue, and null with
            // "True" gives TrueValue.
            return (value is bool flag && flag) != negate ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
