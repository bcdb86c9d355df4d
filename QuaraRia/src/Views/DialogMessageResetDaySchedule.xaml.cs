/*
 * Popup page without a navigation bar whose hardware back press is handed to its view model's
 * button command with "False" rather than closing the page directly.
 */
using QuaraRia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageResetDaySchedule : CustomPopupPage
    {
        public DialogMessageResetDaySchedule()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var listData = BindingContext as QuaraRia.ViewModels.DialogMessageResetDayScheduleViewModel;
            if (listData is not null)
            {
                listData.ButtonTappedCommand.Execute("False");
            }
            // Returning true marks the back press handled, so the platform does not pop the page
            // itself, even when the binding context is not that view model.
            return true;
        }
    }
}
