/*
 * Shows a Syncfusion carousel of temperature labels 7 to 30 and reports the selected index to the
 * bound ZoneOverviewPageViewModel through its commands. The carousel items are built in the
 * constructor and rebuilt on each navigation to the page. A child-lock toggle is loaded from the
 * selected zone's setting when the page appears, and changes go back through ToggleLockCommand.
 * Plus and minus handlers step the carousel by one item.
 */
using QuaraRia.ViewModels;
using MobileControls.Common.Utils;
using MobileControls.Controls;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using Syncfusion.SfCarousel.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneOverviewPage : GradientContentPage, INavigationAware
    {

        #region Constructor
        public ZoneOverviewPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Each appliance cell template gets a reference to this page.
            lstAppliances.ItemTemplate = new DataTemplate(new ApplianceCellTemplate(this).LoadDataTemplate);
            try
            {
                ObservableCollection<SfCarouselItem> lstItems = new ObservableCollection<SfCarouselItem>();
                // The bounds are inclusive, so the loop makes 24 items.
                for (int iCnt = 7; iCnt <= 30; iCnt++)
                {
                    SfCarouselItem coveFlowItem = new SfCarouselItem();
                    var label = new StaticLabel()
                    {
                        Text = iCnt.ToString(),
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        StaticSize = 80
                    };
                    AutomationProperties.SetName(label, iCnt.ToString());
                    // The item wrapper is hidden from accessibility, so the label, named with its
                    // number, is what gets announced.
                    AutomationProperties.SetIsInAccessibleTree(coveFlowItem, false);
                    coveFlowItem.ItemContent = label;
                    lstItems.Add(coveFlowItem);
                }
                carousel.ItemsSource = lstItems;
            }
            catch (Exception ex)
            {
                // If building fails, the error is logged and the carousel may be left without
                // items.
                Logger.LogException(ex, nameof(ZoneOverviewPage), typeof(ZoneOverviewPage).ToString());
            }

        }
        #endregion


        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Replaces the items on every navigation to the page. These labels get no
            // accessibility name and the items are not hidden from the accessibility tree, unlike
            // the ones built in the constructor.
            ObservableCollection<SfCarouselItem> lstItems = new ObservableCollection<SfCarouselItem>();
            for (int iCnt = 7; iCnt <= 30; iCnt++)
            {
                lstItems.Add(new SfCarouselItem()
                {
                    ItemContent = new StaticLabel()
                    {
                        Text = iCnt.ToString(),
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        StaticSize = 80
                    }
                });
            }
            carousel.ItemsSource = lstItems;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        #region Override Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.BindingContext is ZoneOverviewPageViewModel viewModel)
            {
                // The initial value is set before the handler is attached, so loading it does not
                // run ToggleLockCommand. A missing zone or setting shows as unlocked.
                toggle_Lock.IsToggled = viewModel.SelectedZone?.DirectZoneSetting?.IsApplianceChildLocked ?? false;
                toggle_Lock.Toggled += Lock_Toggled;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here matches the attach in OnAppearing, so the handler stays attached only
            // once after repeated appearances.
            toggle_Lock.Toggled -= Lock_Toggled;
        }
        #endregion

        #region Private Methods
        private void Carousel_SelectionChanged(object sender, Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs e)
        {
            // This is the item index, not the label value: index 0 shows 7 and index 23 shows 30.
            int selectedTemperaturePoint = e.SelectedIndex;
            if (BindingContext is ZoneOverviewPageViewModel viewModel)
            {
                viewModel.TemperatureChangedCommand?.Execute(selectedTemperaturePoint);
                // The spoken readout runs only when the view model reports accessibility enabled.
                if (viewModel.IsAccessbilityEnabled)
                {
                    viewModel.SpeakTemperatureCommand?.Execute(selectedTemperaturePoint);
                }
            }
        }
        #endregion

        private void Lock_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                var lockSetting = e.Value;
                // The command runs only when the new value differs from the stored one. If the
                // setting is null, any toggle value counts as different.
                if (this.BindingContext is ZoneOverviewPageViewModel viewModel && lockSetting != viewModel.SelectedZone?.DirectZoneSetting?.IsApplianceChildLocked)
                {
                    viewModel.ToggleLockCommand?.Execute(lockSetting);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Lock_Toggled), typeof(ZoneOverviewPage).ToString());
            }
        }
        private void DecreaseTemperature(object sender, EventArgs e)
        {
            // Moves the carousel back one item.
            carousel.MovePrevious();
        }

        private void IncreaseTemperature(object sender, EventArgs e)
        {
            // Moves the carousel forward one item.
            carousel.MoveNext();
        }
    }
}
