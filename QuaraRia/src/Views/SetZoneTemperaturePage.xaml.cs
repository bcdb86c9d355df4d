/*
 * Fills a carousel with one label for each whole temperature from 7 to 30 and hides the navigation
 * bar. When the selection changes, the selected index goes to the view model's commands. The
 * decrease and increase handlers step the carousel one item back or forward.
 */
using System;
using System.Collections.ObjectModel;
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using MobileControls.Common.Utils;
using MobileControls.Controls;
using Syncfusion.SfCarousel.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetZoneTemperaturePage : GradientContentPage {
        public SetZoneTemperaturePage() {
            // InitializeComponent must run first so that the carousel field exists before the loop
            // fills it.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            try {
                var temperatureValue = new ObservableCollection<SfCarouselItem>();
                // This makes 24 items, so an item's index equals its temperature minus 7.
                for (var i = 7; i <= 30; i++) {
                    var item = new SfCarouselItem();

                    var temperature = new StaticLabel {
                        Text = i.ToString(),
                        TextColor = Color.White,
                        StaticSize = 80,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // The label carries the number as its accessible name, while the wrapping item
                    // is kept out of the accessibility tree.
                    AutomationProperties.SetName(temperature, i.ToString());
                    item.ItemContent = temperature;
                    AutomationProperties.SetIsInAccessibleTree(item, false);
                    temperatureValue.Add(item);
                }

                carousel.ItemsSource = temperatureValue;

                carousel.ItemsSource = temperatureValue;
            } catch (Exception e) {
                // A failure while building the items is logged, and the page is still constructed.
                Logger.LogException(e, nameof(SetZoneTemperaturePage), typeof(SetZoneTemperaturePage).ToString(), "");
            }
        }

        /// <summary>
        /// The commands get the carousel index, not the degrees: index 14 is the label "21".
        /// Nothing runs unless the binding context is a SetZoneTemperaturePageViewModel, and the
        /// temperature is spoken only when IsAccessbilityEnabled is set.
        /// </summary>
        private void Carousel_SelectionChanged(object sender, Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs e) {
            var index = e.SelectedIndex;
            var bindingContext = BindingContext as SetZoneTemperaturePageViewModel;
            if (bindingContext == null) return;
            bindingContext.TemperatureChangedCommand?.Execute(index);
            if (bindingContext.IsAccessbilityEnabled) bindingContext.SpeakTemperatureCommand?.Execute(index);
        }


        /// <summary>
        /// Each step moves one item, which is one degree.
        /// </summary>
        private void DecreaseTemperature(object sender, EventArgs e) {
            carousel.MovePrevious();
        }

        private void IncreaseTemperature(object sender, EventArgs e) {
            carousel.MoveNext();
        }
    }
}
