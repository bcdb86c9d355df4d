/*
 * Shows whether a zone follows its schedule: Schedule mode gives the normal icon, every other mode
 * gives the override icon, and a null setting gives no icon.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class OverrideToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type throws InvalidCastException here.
            DirectZoneSetting viewModel = (DirectZoneSetting)value;

            if (viewModel == null)
            {
                return string.Empty;
            }

            switch (viewModel.CurrentMode)
            {
                // Current mode is "Schedule"
                case (short)ZoneMode.Schedule:

                    return "ic_small_normal";

                default:

                    // This covers any unrecognised mode value too, not only the defined override
                    // modes.
                    return "ic_small_override";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
