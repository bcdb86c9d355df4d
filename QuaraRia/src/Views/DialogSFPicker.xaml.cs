/*
 * Hosts a Syncfusion picker in a popup whose binding context is a DialogSFPickerViewModel. On
 * appearing, it gives the view model a callback that pushes SelectedListItemIndex into the picker.
 * The back button runs the view model's CancelCommand. Selection changes after the first are
 * spoken through the accessibility service when the view model reports accessibility enabled.
 */
#pragma warning disable CA1001 // Types that own disposable fields should be disposable
using System;
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuaraRia.Common.DependancyService;
using QuaraRia.Controls;
using QuaraRia.Model;
using QuaraRia.ViewModels;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSFPicker : CustomPopupPage
    {
		/// <summary>
		/// Lets the first SelectionChanged event pass silently, so the initial selection is not
		/// announced.
		/// </summary>
		private bool hasInitiated = false;
        public DialogSFPicker()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

		protected override void OnAppearing()
        {
            base.OnAppearing();
            var context = this.BindingContext as DialogSFPickerViewModel;
            if (context != null)
            {
                // Set again on each appearance, replacing any earlier callback.
                context.SelectedIndexChangedAction = new Action(this.ExecuteSelectedIndexChangedAction);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var context = this.BindingContext as DialogSFPickerViewModel;
            if (context != null)
            {
                context.CancelCommand.Execute(null);
            }

            // Returning true stops the default back navigation, leaving closing to CancelCommand.
            return true;
        }

        private void ExecuteSelectedIndexChangedAction()
        {
            try
            {
                var context = this.BindingContext as DialogSFPickerViewModel;

                if (context != null)
                {
                    // Posted to the main thread so the picker is updated on the UI thread whatever
                    // thread calls the callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try { picker.SelectedIndex = context.SelectedListItemIndex; }
                        catch { }
                    });
                }
            }
            catch
            {
            }
        }

        private void picker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // NewValue's DisplayName is the text announced below.
            ListItem item = (ListItem)e.NewValue;
			DialogSFPickerViewModel vm = BindingContext as DialogSFPickerViewModel;
            if (!hasInitiated)
                hasInitiated = true;
            else if (vm.IsAccessbilityEnabled)
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(item.DisplayName);
		}
    }
}
