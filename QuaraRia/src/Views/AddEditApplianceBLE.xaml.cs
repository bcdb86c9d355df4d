/*
 * Builds the device-setup page entirely in code: a header with a bound title and a close control,
 * then three step panels stacked in one layout (an outdated-Android notice, enable location
 * services, wait for the flashing light). Each panel is shown or hidden by its own boolean binding
 * path, so the binding context decides which step the user sees. Every panel comes from
 * CreateStep, which combines an image, translated title and detail labels, and a button from
 * CreateButton. That button's command is bound by path, and it passes a fixed string as its
 * parameter. Styles are read from application resources and text from translation markup
 * extensions, so both must be available before the constructor runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Prism.Navigation;
using QuaraRia.Common.Effects;
using Plugin.BLE.Abstractions.Exceptions;
using QuaraRia.Common.Utils;
using QuaraRia.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Buttons;
using Prism;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditApplianceBLE : ContentPage
    {
        private StackLayout mainLayout;
        private Grid grdHeader;

        public AddEditApplianceBLE()
        {
            InitializeComponent();
            // The bar is hidden because the page draws its own header with a close control bound
            // to CloseCommand.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Bindings here are by path only, so they take effect once a binding context with
        /// PageIsActive, Title, the step flags and the commands is assigned.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(IsVisibleProperty, "PageIsActive");

            mainLayout = new StackLayout { Style = GetStyle("mainLayout") };
            mainLayout.Effects.Add(new SafeAreaPaddingEffect());

            var roundedCornerView = new MobileControls.Controls.RoundedCornerView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            roundedCornerView.SetValue(StackLayout.SpacingProperty, 0d);

            var contentLayout = new StackLayout { Style = GetStyle("fullHeightNoSpacing") };
            contentLayout.Effects.Add(new SafeAreaPaddingBottomEffect());

            grdHeader = new Grid { Padding = new Thickness(14, 0, 14, 0) };
            grdHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

            var titleLabel = new Label { Style = GetStyle("darkColorPageTitle") };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(titleLabel, 1);
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            grdHeader.Children.Add(titleLabel);

            var closeFrame = new Frame
            {
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new CachedImage
                {
                    Source = "ic_close",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            AutomationProperties.SetIsInAccessibleTree(closeFrame, true);
            AutomationProperties.SetName(closeFrame, TranslateScreenReader("CloseButton"));
            AutomationProperties.SetHelpText(closeFrame, TranslateScreenReader("DoubleTapToActivate"));
            Grid.SetColumn(closeFrame, 2);
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            closeFrame.GestureRecognizers.Add(closeTap);
            grdHeader.Children.Add(closeFrame);

            contentLayout.Children.Add(grdHeader);

            var okButton = CreateButton("OkUpperCase", "OKUppercase", 100, "CloseCommand", "IsOldAndroid");
            var oldAndroidContainer = CreateStep("IsOldAndroid", "contIsOldAndroid", CreateStepImage("gr_alert"),
                "InvalidVersionTitle", "InvalidVersionDescNetwork", okButton);
            AutomationProperties.SetIsInAccessibleTree(oldAndroidContainer, false);
            Grid.SetRow(oldAndroidContainer, 1);
            contentLayout.Children.Add(oldAndroidContainer);

            var step0Button = CreateButton("NextUpperCase", "NextUppercase", 200, "NextCommand", "Step0");
            AutomationProperties.SetIsInAccessibleTree(step0Button.Content, false);
            contentLayout.Children.Add(CreateStep("IsStep0Visible", "contStep0", CreateStepImage("gr_location"),
                "EnableLocationServices", "EnableLocationServicesSetupDetail", step0Button));

            var step1Image = CreateStepImage("gr_hub_discovery");
            AutomationProperties.SetIsInAccessibleTree(step1Image, true);
            AutomationProperties.SetName(step1Image, TranslateScreenReader("IllustrationOfButtonsOnDevice"));
            var step1Button = CreateButton("YesTheLightIsFlashingBlue", "YesTheLightIsFlashingBlue", 299, "NextCommand", "Step1");
            step1Button.AutomationId = "btnStep1Next";
            AutomationProperties.SetIsInAccessibleTree(step1Button.Content, false);
            contentLayout.Children.Add(CreateStep("IsStep1Visible", "contStep1", step1Image,
                "WaitForTheLights", "WaitForTheLightsDetail", step1Button));

            roundedCornerView.Children.Add(contentLayout);
            mainLayout.Children.Add(roundedCornerView);
            Content = mainLayout;
        }

        /// <summary>
        /// The grid splits its height by star weights, image in row 0 and text plus button in row
        /// 1. The ScrollView lets a panel scroll when the screen is shorter than its content.
        /// </summary>
        private static ContentView CreateStep(string isVisiblePath, string automationId, View image, string titleKey, string detailKey, View button)
        {
            var textLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(35, 0, 35, 0),
                Spacing = 10
            };
            textLayout.Children.Add(CreateTextLabel(titleKey, "boldLightColorLabel"));
            textLayout.Children.Add(CreateTextLabel(detailKey, "lightColorLabel"));

            var buttonLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            buttonLayout.Children.Add(button);

            var bottomLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Row 1 puts the text and button below the image, which stays in the default row 0.
            Grid.SetRow(bottomLayout, 1);
            bottomLayout.Children.Add(textLayout);
            bottomLayout.Children.Add(buttonLayout);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // With 40* and 60*, a 500-unit-tall grid gives the image 200 units and the text and
            // button area 300.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Star) });
            grid.Children.Add(image);
            grid.Children.Add(bottomLayout);

            var container = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = automationId,
                Content = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = grid
                }
            };
            container.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return container;
        }

        private static CachedImage CreateStepImage(string source)
        {
            return new CachedImage
            {
                Source = source,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
        }

        private static Label CreateTextLabel(string textKey, string styleKey)
        {
            var label = new Label
            {
                Text = Translate(textKey),
                Style = GetStyle(styleKey),
                HorizontalTextAlignment = TextAlignment.Center
            };
            AutomationProperties.SetIsInAccessibleTree(label, true);
            return label;
        }

        /// <summary>
        /// nameKey supplies the screen-reader name and labelKey supplies the visible text.
        /// commandParameter tells the shared command which step fired, for example "Step0" or
        /// "Step1" for NextCommand.
        /// </summary>
        private static SfButton CreateButton(string nameKey, string labelKey, double widthRequest, string commandPath, string commandParameter)
        {
            Label label = new MobileControls.Controls.StaticLabel();
            label.Text = Translate(labelKey);
            label.Style = GetStyle("roundedSolidPinkButtonLabel");

            var button = new SfButton
            {
                Style = GetStyle("roundedSolidPinkButton"),
                WidthRequest = widthRequest,
                CommandParameter = commandParameter,
                Content = label
            };
            AutomationProperties.SetIsInAccessibleTree(button, true);
            AutomationProperties.SetName(button, Translate(nameKey));
            AutomationProperties.SetHelpText(button, TranslateScreenReader("DoubleTapToActivate"));
            button.SetBinding(SfButton.CommandProperty, commandPath);
            return button;
        }

        private static Style GetStyle(string key)
        {
            // The cast fails if the resource entry is not a Style.
            return (Style)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // ProvideValue is called with a null service provider, and its result is cast to
            // string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static string TranslateScreenReader(string key)
        {
            return (string)((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }
    }
}
