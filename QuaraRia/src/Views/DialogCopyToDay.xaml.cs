/*
 * Popup page code-behind that hides the navigation bar and sends the hardware back button to the
 * bound view model's cancel command.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views {
[XamlCompilation ( XamlCompilationOptions.Compile )]
    public partial class DialogCopyToDay : CustomPopupPage {
        public DialogCopyToDay () {
            InitializeComponent ();

            NavigationPage.SetHasNavigationBar ( this,false );
        }

        protected override bool OnBackButtonPressed () {
            var myViewModel = BindingContext as DialogCopyToDayViewModel;
            if (myViewModel != null)
            {
                myViewModel.CancelCommand.Execute ( null );
            }
            // Returning true consumes the back press, even when no such view model is bound.
            return true;
        }
    }
}
