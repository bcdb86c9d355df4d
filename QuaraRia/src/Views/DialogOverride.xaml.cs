/*
 * Popup page with no navigation bar, where a hardware back press runs the view model's cancel
 * command instead of closing the page directly.
 */
using Prism;
using Prism.Mvvm;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms.Xaml;
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using QuaraRia.Services;
using Xamarin.Forms;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogOverride : CustomPopupPage
    {
        public DialogOverride()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

        }

        protected override bool OnBackButtonPressed()
        {
            if(BindingContext is DialogOverrideViewModel viewModel)
            {
                viewModel.CancelCommand.Execute(null);
            }

            // Returning true marks the press handled, so it is swallowed even when no
            // DialogOverrideViewModel is bound.
            return true;
        }
    }
}
