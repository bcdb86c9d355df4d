using System.Resources;
using QuaraRia.Resx;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// XAML extension <c>{helpers:TranslateScreenReader Key}</c>: the screen reader's text of the key
    /// (ScreenReaderLanguageResources) in the phone's language, or the key itself when there is no such text.
    /// </summary>
    public class TranslateScreenReaderExtension : TranslateExtension
    {
        /// <summary>
        /// Only the resource source changes. Null keys and the fallback to the key behave as in the
        /// base.
        /// </summary>
        protected override ResourceManager Resources => ScreenReaderLanguageResources.ResourceManager;
    }
}
