/*
 * Maps an integer connection state to a hub icon name: 2 gives online, 1 offline, -2 no
 * information, and every other value the issue icon.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class SiteConnectionStateImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires a boxed int, so null or a boxed short throws on unboxing. Values such as 0
            // or -1 fall through to the issue icon.
            int val = (int)value;
            switch(val)
            {
                case 2:
                    return "ic_hub_online";
                case 1:
                    return "ic_hub_offline";
                case -2:
                    return "ic_hub_noInfo";
                default:
                    return "ic_hub_issue";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
