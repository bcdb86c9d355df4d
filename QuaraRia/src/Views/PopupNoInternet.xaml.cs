/*
 * Blocks the user on a page with a retry button until the device reports internet access, then
 * closes that page by popping it from the modal stack; a spinner replaces the button during each
 * check.
 */
using System;

namespace QuaraRia.Views {
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PopupNoInternet : Xamarin.Forms.ContentPage {
        
        public PopupNoInternet() {
            this.InitializeComponent();
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
        
        /// <summary>
        /// Returning true swallows the hardware back button, so a successful retry is the only way
        /// off this page.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }
        
        private async void BtnTryAgain_Tapped(object sender, EventArgs e) {
            try {
                this.UpdateDisplay(true);
                // The spinner stays up for two seconds before connectivity is read.
                await System.Threading.Tasks.Task.Delay(2000);
                if ((Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)) {
                    await this.Navigation.PopModalAsync();
                }
                else {
                    this.UpdateDisplay(false);
                }
            }
            catch (Exception ex) {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(BtnTryAgain_Tapped), typeof(PopupNoInternet).ToString(), "", "D:\\a\\1\\s\\QuaraRia\\Code\\QuaraRia\\QuaraRia\\Views\\PopupNoInternet.xaml.cs", 63);
                // Restores the button after any failure so the user can try again.
                this.UpdateDisplay(false);
            }
        }
        
        /// <summary>
        /// True shows the running spinner and hides the button; false does the reverse.
        /// </summary>
        private void UpdateDisplay(bool isRetrying) {
            this.actBusy.IsVisible = isRetrying;
            this.actBusy.IsRunning = isRetrying;
            this.btnTryAgain.IsVisible = !isRetrying;
        }
    }
}
