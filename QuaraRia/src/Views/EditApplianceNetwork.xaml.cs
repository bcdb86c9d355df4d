/*
 * Code-behind for a page with two collapsible sections, proxy and static IP, each toggled by a
 * callback it hands to the view model. It hides the navigation bar and sends the hardware back
 * button to the view model's BackCommand. The callbacks are installed in OnAppearing, and only
 * when BindingContext is already the view model at that moment. Each callback animates its section
 * open or closed, cross-fades a label the other way, and then flips the matching visibility flag
 * on the view model.
 */
using System;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditApplianceNetwork : ContentPage
    {
        public EditApplianceNetwork()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }


        /// <summary>
        /// Returns true even when BindingContext is not the view model, so the platform never pops
        /// the page itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is EditApplianceNetworkViewModel bindingContext)
            {
                bindingContext.BackCommand.Execute(null);
            }
            return true;
        }

        protected override void OnAppearing()
        {
            if (this.BindingContext is EditApplianceNetworkViewModel bindingContext)
            {
                // Reassigned on every appearance, so the view model's actions always call into
                // this page instance.
                bindingContext.ProxyTitleTappedAction = new Action(ExecuteProxyTitleTappedAction);
                bindingContext.StaticIPTitleTappedAction = new Action(ExecuteStaticIPTitleTappedAction);
            }
        }
        void ExecuteProxyTitleTappedAction()
        {
            var bindingContext = this.BindingContext as EditApplianceNetworkViewModel;
            // True means the section is open, so its height tweens from 260 to 0 over 1000 ms in
            // 16 ms steps while the label fades in.
            if (bindingContext.IsProxyVisible)
            {
                stkProxy.FadeTo(0, 1000, Easing.CubicOut);
                stkProxy.Animate("invis", input => stkProxy.HeightRequest = input, 260, 0, 16, 1000, Easing.CubicOut);
                lblProxy.FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkProxy.Animate("invis", input => stkProxy.HeightRequest = input, 0, 260, 16, 1000, Easing.CubicOut);
                stkProxy.FadeTo(1, 1000, Easing.CubicOut);
                lblProxy.FadeTo(0, 1000, Easing.CubicOut);
            }
            // Flipped after the animations start, so the next tap runs the opposite branch.
            bindingContext.IsProxyVisible = !bindingContext.IsProxyVisible;
        }
        void ExecuteStaticIPTitleTappedAction()
        {
            var bindingContext = this.BindingContext as EditApplianceNetworkViewModel;
            // Same pattern as the proxy toggle, with a 340 height for the static IP section.
            if (bindingContext.IsStaticIPVisible)
            {
                stkStaticIP.FadeTo(0, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", input => stkStaticIP.HeightRequest = input, 340, 0, 16, 1000, Easing.CubicOut);
                lblStaticIP.FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkStaticIP.FadeTo(1, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", input => stkStaticIP.HeightRequest = input, 0, 340, 16, 1000, Easing.CubicOut);
                lblStaticIP.FadeTo(0, 1000, Easing.CubicOut);
            }
            bindingContext.IsStaticIPVisible = !bindingContext.IsStaticIPVisible;
        }
    }
}
