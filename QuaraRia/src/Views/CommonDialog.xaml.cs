/*
 * A popup page with no navigation bar whose hardware back button closes the dialog through its
 * view model's CloseCommand.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// The popup that shows a MobileControls <c>CommonDialogConfig</c> (navigated to as "CommonDialog").
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonDialog : CustomPopupPage
    {
        public CommonDialog()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as CommonDialogViewModel)?.CloseCommand.Execute(null);
            // Returning true consumes the back press, so the default back handling never runs;
            // without a matching view model the press does nothing.
            return true;
        }
    }
}
