/*
 * Backs a page whose Proxy and Static IP sections open and close when their titles are tapped. On
 * each appearance it gives the view model its two toggle handlers as callbacks, so the tap logic
 * in the view model drives the animations here. Each handler reads the view model's visibility
 * flag, animates the section and its label, then flips the flag. The hardware back button is
 * routed to the view model's BackCommand.
 */
using QuaraRia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceAdvanced : ContentPage
    {
        public AddApplianceAdvanced()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            var viewModel = BindingContext as AddApplianceAdvancedViewModel;
            viewModel?.BackCommand.Execute(null);
            // Returning true marks the press as handled, so the page is not popped by default and
            // navigation is left to BackCommand.
            return true;
        }
        protected override void OnAppearing()
        {
            var viewModel = BindingContext as AddApplianceAdvancedViewModel;
            if (viewModel != null)
            {
                // This is set again on every appearance, so the callbacks always point at this
                // page's handlers.
                viewModel.ProxyTitleTappedAction = ExecuteProxyTitleTappedAction;
                viewModel.StaticIPTitleTappedAction = ExecuteStaticIPTitleTappedAction;
            }
        }
        void ExecuteProxyTitleTappedAction()
        {
            var viewModel = BindingContext as AddApplianceAdvancedViewModel;
            // The flag still holds the state before the tap. If it is true, the section shrinks
            // and fades out while the label fades in; if false, the reverse.
            if (viewModel.IsProxyVisible)
            {
                stkProxy.FadeTo(0, 1000, Easing.CubicOut);
                // The height runs from 260 to 0, updated every 16 ms over 1000 ms.
                stkProxy.Animate("invis", new Action<double>(input => stkProxy.HeightRequest = input), 260, 0, 16, 1000, Easing.CubicOut);
                lblProxy.FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkProxy.Animate("invis", new Action<double>(input => stkProxy.HeightRequest = input), 0, 260, 16, 1000, Easing.CubicOut);
                stkProxy.FadeTo(1, 1000, Easing.CubicOut);
                lblProxy.FadeTo(0, 1000, Easing.CubicOut);
            }
            // The animations are not awaited, so the flag flips while they are still running.
            viewModel.IsProxyVisible = !viewModel.IsProxyVisible;
        }
        void ExecuteStaticIPTitleTappedAction()
        {
            var viewModel = BindingContext as AddApplianceAdvancedViewModel;
            // This mirrors the proxy toggle, but the height runs between 0 and 340.
            if (viewModel.IsStaticIPVisible)
            {
                stkStaticIP.FadeTo(0, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", new Action<double>(input => stkStaticIP.HeightRequest = input), 340, 0, 16, 1000, Easing.CubicOut);
                lblStaticIP.FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkStaticIP.FadeTo(1, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", new Action<double>(input => stkStaticIP.HeightRequest = input), 0, 340, 16, 1000, Easing.CubicOut);
                lblStaticIP.FadeTo(0, 1000, Easing.CubicOut);
            }
            viewModel.IsStaticIPVisible = !viewModel.IsStaticIPVisible;
        }
    }
}
