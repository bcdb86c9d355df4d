/*
 * Dialog page with no navigation bar that turns the hardware back press into the view model's
 * "Button1" command.
 */
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageNoImage
    {
        public DialogMessageNoImage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }


        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DialogMessageViewModel)?.ButtonTappedCommand.Execute("Button1");
            // Returning true consumes the press, so the system never pops the page itself.
            return true;
        }
    }
}
