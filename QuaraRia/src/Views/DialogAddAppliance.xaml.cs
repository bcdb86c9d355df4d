/*
 * A popup page that loads its XAML layout and hides the navigation bar when built, and keeps the
 * hardware back button from closing it.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using QuaraRia.Common.Utils;
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogAddAppliance : CustomPopupPage
    {
        public DialogAddAppliance()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the default pop never runs and
            // the popup must be closed another way.
            return true;
        }
    }
}
