/*
 * Binds MobileControls converters to Xamarin.Forms elements, configured as the app's pages
 * configure them and given the app's models as binding context, so that converter or validation
 * changes in that library show up here. Each converter test sets binding contexts or changes model
 * state and reads the resulting property of the bound element. The last test checks the entry used
 * in the app's dialogs accepts only what its validation settings allow.
 */
using MobileControls.Common;
using MobileControls.Common.Converters;
using QuaraRia.Model;
using Xamarin.Forms;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The rules of the MobileControls library the app's pages rely on: its converters bound as the app's XAML and
    /// code-behinds configure them, on the app's models, and the checks of its dialog contents.
    /// </summary>
    public class MobileControlsTests
    {
        #region Converters

        [Fact]
        public void SiteNameErrorColoursThePlaceholderUntilTheNameIsValid()
        {
            // AddEditSite.xaml: PlaceholderColor="{Binding SiteDetails.Errors[Name], Converter={StaticResource FirstErrorToPlaceholderColorConverter}}"
            var converter = new ErrorToColorConverter { ValidColor = Color.FromHex("#AAAAAA"), InvalidColor = Color.FromHex("#E03676") };
            // An empty name is not yet validated, so Errors has no entry for it and the
            // placeholder keeps the valid colour.
            var site = new DirectSite { Name = "" };
            var entry = new Entry { BindingContext = site };
            entry.SetBinding(Entry.PlaceholderColorProperty, new Binding("Errors[Name]", converter: converter));

            Assert.Equal(converter.ValidColor, entry.PlaceholderColor);

            // Validation records the error and the binding to Errors[Name] picks it up, turning
            // the placeholder to the invalid colour.
            site.ValidateProperty(nameof(DirectSite.Name));

            Assert.Equal(converter.InvalidColor, entry.PlaceholderColor);

            site.Name = "Home";
            // Setting a valid name alone is not enough; validating again clears the error and
            // restores the valid colour.
            site.ValidateProperty(nameof(DirectSite.Name));

            Assert.Equal(converter.ValidColor, entry.PlaceholderColor);
        }

        [Fact]
        public void SiteRowsCountTheirZonesInWords()
        {
            // SelectSite.xaml: NumberOfItemsToTextConverter OneItemText=ZoneLowercase MultiItemText=ZonesLowercase
            var label = new Label();
            // The converter prefixes the count to the matching word: 1 gives "1 zone", 3 gives "3
            // zones".
            label.SetBinding(Label.TextProperty, new Binding(nameof(DirectSite.NumberOfZones),
                converter: new NumberOfItemsToTextConverter { OneItemText = "zone", MultiItemText = "zones" }));

            label.BindingContext = new DirectSite { NumberOfZones = 1 };
            Assert.Equal("1 zone", label.Text);

            label.BindingContext = new DirectSite { NumberOfZones = 3 };
            Assert.Equal("3 zones", label.Text);
        }

        [Fact]
        public void WifiListShowsTheBusyIndicatorInPlaceOfTheRefreshButtonWhileRefreshing()
        {
            // WifiList.xaml.cs: one BooleanToOpacityConverter, parameter "True" for the refresh button, "False" for the indicator.
            var converter = new BooleanToOpacityConverter();
            var refreshButton = new Frame();
            var busyIndicator = new ActivityIndicator();
            // One converter, two parameters: the opacity is 1 only when the bound value differs
            // from the parameter, so exactly one of the two elements shows at a time.
            refreshButton.SetBinding(VisualElement.OpacityProperty, new Binding("IsRefreshing", converter: converter, converterParameter: "True"));
            busyIndicator.SetBinding(VisualElement.OpacityProperty, new Binding("IsRefreshing", converter: converter, converterParameter: "False"));

            // An anonymous object works as binding context because bindings read the property by
            // name through reflection.
            refreshButton.BindingContext = busyIndicator.BindingContext = new { IsRefreshing = true };
            Assert.Equal((0d, 1d), (refreshButton.Opacity, busyIndicator.Opacity));

            refreshButton.BindingContext = busyIndicator.BindingContext = new { IsRefreshing = false };
            Assert.Equal((1d, 0d), (refreshButton.Opacity, busyIndicator.Opacity));
        }

        [Fact]
        public void NetworksAreLabelledByTheirBand()
        {
            var converter = new WifiFrequencyConverter { FrequencyTwoG = "2.4 GHz", FrequencyFiveG = "5 GHz" };
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(WifiInformation.WifiFrequency), converter: converter));

            // 2437 MHz falls in the 2.4 GHz band and 5180 MHz in the 5 GHz band; 900 MHz matches
            // neither and gives an empty text.
            label.BindingContext = new WifiInformation { Frequency = 2437 };
            Assert.Equal("2.4 GHz", label.Text);

            label.BindingContext = new WifiInformation { Frequency = 5180 };
            Assert.Equal("5 GHz", label.Text);

            label.BindingContext = new WifiInformation { Frequency = 900 };
            Assert.Equal("", label.Text);
        }

        #endregion

        #region Dialog contents

        [Fact]
        public void InviteEntryAcceptsOnlyAnEmailAddress()
        {
            // UsersPageViewModel: the invite dialog's entry has IsEmail, its SEND INVITE button ValidateContent.
            var email = CommonDialogContentTypes.GetEntry();
            // With IsEmail set, an empty entry and a bare name both fail, while an address with
            // surrounding spaces passes.
            email.IsEmail = true;

            Assert.False(email.Validate());

            email.EntryText = "ann";
            Assert.False(email.Validate());

            email.EntryText = " ann@example.com ";
            Assert.True(email.Validate());

            // Without IsEmail, text made only of spaces still fails validation.
            var password = CommonDialogContentTypes.GetEntry();
            password.EntryText = "   ";
            Assert.False(password.Validate());
        }

        #endregion
    }
}
