/*
 * Popup page that hides the navigation bar and sends the hardware back button through the view
 * model's button command as "Button1".
 */
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogDeleteAccount : Controls.CustomPopupPage
    {
        public DialogDeleteAccount()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is DialogDeleteAccountViewModel vm)
            {
                // Back press acts like tapping the first button.
                vm.ButtonTappedCommand.Execute("Button1");
            }

            // True marks the back press handled, so the page is never popped by default, even
            // without that view model.
            return true;
        }
    }
}
