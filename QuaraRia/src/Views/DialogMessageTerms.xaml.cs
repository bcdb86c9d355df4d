/*
 * Code-behind for a popup page that builds its layout from XAML, hides the navigation bar and
 * keeps the back button from closing it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuaraRia.Common.Utils;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

using Prism.Commands;



using System.Resources;
using MobileControls.Common.Converters;
using QuaraRia.Controls;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageTerms : CustomPopupPage
    {
        public DialogMessageTerms()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the default back navigation does
            // not run.
            return true;
        }
    }
}
