/*
 * A country-picker popup page hands back presses to its view model's OK command. It reads each
 * picker selection change aloud through the accessibility service when the view model reports
 * accessibility enabled. The first selection change is not announced.
 */
using QuaraRia.Common.DependancyService;
using QuaraRia.Controls;
using QuaraRia.Model;
using QuaraRia.ViewModels;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogCountryPicker : CustomPopupPage
    {
        /// <summary>
        /// Stays false until the first SelectionChanged event, so that event only sets it and
        /// announces nothing.
        /// </summary>
        private bool hasInitiated = false;

        public DialogCountryPicker()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as DialogCountryPickerViewModel;

            if (vm != null)
            {
                vm.OKCommand.Execute(null);
            }

            // Returning true consumes the press, so the default back navigation never runs.
            return true;
        }

        private void pickerCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {
            var item = (CountryListItem)e.NewValue;
            var vm = BindingContext as DialogCountryPickerViewModel;
            if (!hasInitiated)
            {
                hasInitiated = true;
            }
            else if (vm.IsAccessbilityEnabled)
            {
                // Speaks the newly selected country's display name.
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(item.DisplayName);
            }
        }
    }
}
