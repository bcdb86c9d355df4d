/*
 * Code-behind for the page that creates or renames a zone, with the navigation bar hidden. It
 * listens to the view model's IconSelectedEvent and marks the chosen icon by giving its frame a
 * purple border. The back key is routed to the view model's CloseCommand.
 */
using QuaraRia.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// Creates a zone (or renames one): a predefined zone name from the picker and an icon.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddZone : ContentPage
    {
        public AddZone()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is AddZoneViewModel viewModel)
            {
                // Subscribes each time a view model of this type becomes the binding context.
                viewModel.IconSelectedEvent += IconSelected;
            }
        }

        private void IconSelected(object sender, EventArgs e)
        {
            var icon = ((AddZoneViewModel.IconSelectedEventArgs)e).Item;
            foreach (var frame in grdIcons.Children.OfType<Frame>())
            {
                // Matching relies on each icon Frame's AutomationId equalling the icon name the
                // event carries; every other frame is reset to the default border, so exactly one
                // stays highlighted.
                frame.BorderColor = frame.AutomationId == icon ? Color.FromHex("#7000A5") : Color.Default;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as AddZoneViewModel)?.CloseCommand.Execute(null);
            // Returning true marks the back key as handled, so the page is not popped directly and
            // CloseCommand decides what happens.
            return true;
        }
    }
}
