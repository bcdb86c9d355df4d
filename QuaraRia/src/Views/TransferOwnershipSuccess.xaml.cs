using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// Tells the former owner that the site now belongs to the chosen user.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipSuccess : ContentPage
    {
        public TransferOwnershipSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Back runs the view model's CloseCommand, and true suppresses the default pop. Any other
        /// binding context makes back do nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as TransferOwnershipSuccessViewModel)?.CloseCommand.Execute(null);
            return true;
        }
    }
}
