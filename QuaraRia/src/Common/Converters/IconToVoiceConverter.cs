/*
 * Maps an icon name to spoken text by using it, optionally trimmed, as a key into the
 * screen-reader resources. Any exception falls back to the raw value.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using MobileControls.Common.DependancyService;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class IconToVoiceConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                try
                {
                    CultureInfo cultureInfo = null;

                    // On iOS and Android the culture comes from the ILocalize dependency service.
                    // Elsewhere it stays null, and GetString then uses the current UI culture.
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ||
                        Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    {
                        cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                    }

                    var enumResourceManager = new ResourceManager("QuaraRia.Resx.ScreenReaderLanguageResources", typeof(IconToVoiceConverter).GetTypeInfo().Assembly);

                    if (parameter != null && parameter is string)
                    {
                        // The parameter is stripped from the value to form the key, so value
                        // "ic_small_eco" with parameter "ic_small_" looks up "eco". An empty
                        // parameter makes Replace throw, and the catch turns that into the raw
                        // value.
                        return enumResourceManager.GetString(((string)value).Replace((string)parameter, string.Empty), cultureInfo);
                    }

                    return enumResourceManager.GetString((string)value, cultureInfo);
                }
                catch
                {
                    return value;
                }
            }

            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
