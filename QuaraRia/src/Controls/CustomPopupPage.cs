using Rg.Plugins.Popup.Pages;

namespace QuaraRia.Controls
{
    /// <summary>
    /// The base of the app's dialogs: a popup page.
    /// </summary>
    public class CustomPopupPage : PopupPage
    {
    }
}
