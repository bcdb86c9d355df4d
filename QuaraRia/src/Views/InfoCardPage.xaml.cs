/*
 * Shows a list of info cards in a carousel on a popup page with no navigation bar. Initialization
 * copies the passed card list, tries to preload the first card's image and binds the list to the
 * carousel at a fixed item size. Each carousel selection change sends the selected index to the
 * view model's command.
 */
namespace QuaraRia.Views {
    using System;
    using System.Collections.Generic;
    using FFImageLoading;
    using Prism.Navigation;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using QuaraRia.ViewModels;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class InfoCardPage : QuaraRia.Controls.CustomPopupPage, Prism.Navigation.IInitialize, Prism.Navigation.INavigationAware, Prism.Navigation.INavigatedAware {
        
        private System.Collections.Generic.List<QuaraRia.Model.InfoCard> infoCards;
        
        public InfoCardPage() {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

        }
        
        public virtual void Initialize(INavigationParameters parameters) {
            if((parameters.ContainsKey("cardsList"))) {
                var paramCardsList = parameters.GetValue<List<QuaraRia.Model.InfoCard>>("cardsList");
                // Copying means later changes to the caller's list do not alter the carousel's
                // source.
                infoCards = new List<QuaraRia.Model.InfoCard>(paramCardsList);
                // A preload failure is logged and not rethrown, so the carousel is still bound.
                try {
                    if(infoCards.Count > 0) {
                        // Only the first card's image is preloaded; an empty list skips this.
                        ImageService.Instance?.LoadCompiledResource(infoCards[0].ImageSource)?.Preload();
                    }
                }
                catch(Exception ex) {
                    MobileControls.Common.Utils.Logger.LogException(ex, "Error preloading images", typeof(InfoCardPage).ToString(), "");
                }
                carousel.ItemsSource = infoCards;
                carousel.ItemHeight = 470;
                carousel.ItemWidth = 300;
            }
        }
        
        public virtual void OnNavigatedTo(INavigationParameters parameters) {
            // Runs on each navigation to this page.
            carousel.IsEnabled = true;
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }
        
        protected override bool OnBackButtonPressed() {
            // Returning true consumes the back press, so the back button never closes this page.
            return true;
        }
        
        private void Carousel_SelectionChanged(object sender, Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs e) {
            var position = e.SelectedIndex;
            // If the binding context is not this view model, the selection is ignored.
            if(((this.BindingContext as InfoCardPageViewModel) != null)) {
                (this.BindingContext as InfoCardPageViewModel).PositionSelectedCommand?.Execute(position);
            }
        }
    }
}
