/*
 * A popup page without a navigation bar that treats the hardware back button as a tap on "Button1"
 * of its dialog view model.
 */
using QuaraRia.Common;
using QuaraRia.Common.Utils;
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageNoImageBig : CustomPopupPage
    {
        public DialogMessageNoImageBig() : base()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var model = this.BindingContext as DialogMessageViewModel;
            // If the binding context is not a DialogMessageViewModel, nothing runs, yet returning
            // true still consumes the back press and blocks default back handling.
            if (model != null) { model.ButtonTappedCommand.Execute("Button1"); }
            return true;
        }
    }
}
