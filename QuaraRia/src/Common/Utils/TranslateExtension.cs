using System;
using System.Globalization;
using System.Resources;
using MobileControls.Common.DependancyService;
using QuaraRia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// XAML extension <c>{helpers:Translate Key}</c>: the app's text of the key (LanguageResources) in the phone's
    /// language, or the key itself when there is no such text.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>The key of the text.</summary>
        public string Text { get; set; }

        /// <summary>The resources the key is looked up in.</summary>
        protected virtual ResourceManager Resources => LanguageResources.ResourceManager;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key gives empty text instead of the ResourceManager's argument exception.
            if (Text == null)
            {
                return string.Empty;
            }
            // Falls back to the UI culture when no ILocalize service is registered.
            var culture = DependencyService.Get<ILocalize>()?.GetCurrentCultureInfo() ?? CultureInfo.CurrentUICulture;
            // Showing the key makes a missing text visible rather than blank.
            return Resources.GetString(Text, culture) ?? Text;
        }
    }
}
