/*
 * Builds the voice readiness test page entirely in code: a header with a back image bound to
 * BackCommand, then three panels. The panels are the result list with a Next button, a no-sites
 * message and an error message with a retry button. Each panel's visibility is bound to its own
 * view-model flag (HasResults, HasNoSites, ErrorRunningTest), and the whole page's visibility to
 * PageIsActive. Styles come from application resources, and text comes from the translation
 * extensions.
 */
using QuaraRia.Views;
using QuaraRia.Common.Converters;
using QuaraRia.Common.Effects;
using QuaraRia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using MobileControls.Controls;
using Syncfusion.XForms.Buttons;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestVoiceReadiness : ContentPage
    {
        private TestVoiceReadiness Page;
        private StackLayout mainLayout;
        private Grid grdHeader;
        private ContentView contVoiceTestResults;
        private ListView lstVoiceTestResults;
        private ContentView vwNoSites;
        private ContentView contError;

        public TestVoiceReadiness()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps only letters and spaces in a site's new name, as AddEditSite does.
        /// </summary>
        private void TxtSiteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // NewTextValue can be null, and Regex.Replace would throw on a null input.
            if (sender is Entry entry && e.NewTextValue != null)
            {
                // Setting Text raises TextChanged again; that second pass strips nothing, so it
                // ends there. Example: "Ab1 c" becomes "Ab c".
                entry.Text = System.Text.RegularExpressions.Regex.Replace(e.NewTextValue, "[^a-zA-Z ]", string.Empty);
            }
        }

        /// <summary>
        /// Converters are placed in Resources first so their keys exist before any child view or
        /// item template is built.
        /// </summary>
        private void InitializeComponent()
        {
            Page = this;

            Resources = new ResourceDictionary
            {
                { "NegateBooleanConverter", new NegateBooleanConverter() },
                { "VoiceTestErrorToColorConverter", new VoiceTestErrorToColorConverter() },
                { "VoiceTestSiteErrorToIconConverter", new VoiceTestSiteErrorToIconConverter() },
                { "VoiceTestSiteErrorToTextConverter", new VoiceTestSiteErrorToTextConverter() },
                { "ErrorToHelpTextConverter", new ErrorToHelpTextConverter() },
                { "SiteAccessibilityConverter", new SiteAccessibilityConverter() }
            };
            SetBinding(IsVisibleProperty, "PageIsActive");

            mainLayout = new StackLayout();
            mainLayout.Style = GetStyle("mainLayout");
            mainLayout.Effects.Add(new SafeAreaPaddingEffect());

            var roundedCornerView = new RoundedCornerView();
            roundedCornerView.VerticalOptions = LayoutOptions.FillAndExpand;
            roundedCornerView.HorizontalOptions = LayoutOptions.FillAndExpand;
            roundedCornerView.Padding = new Thickness(0d);
            roundedCornerView.SetValue(StackLayout.SpacingProperty, 0d);

            var contentLayout = new StackLayout();
            contentLayout.Style = GetStyle("fullHeightNoSpacing");
            contentLayout.Effects.Add(new SafeAreaPaddingBottomEffect());

            // Header
            grdHeader = new Grid();
            grdHeader.Padding = new Thickness(14d, 0d, 14d, 0d);
            grdHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

            var backImage = new CachedImage();
            backImage.Source = "ic_back";
            AutomationProperties.SetIsInAccessibleTree(backImage, true);
            backImage.SetValue(AutomationProperties.NameProperty, TranslateForScreenReader("BackButton"));
            backImage.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
            backImage.Aspect = Aspect.AspectFit;
            backImage.VerticalOptions = LayoutOptions.Center;
            backImage.HorizontalOptions = LayoutOptions.Start;
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            backImage.GestureRecognizers.Add(backTap);
            grdHeader.Children.Add(backImage);

            var titleLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            titleLabel.Text = Translate("TestYourVoiceReadiness");
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Style = GetStyle("darkColorPageTitle");
            grdHeader.Children.Add(titleLabel);

            contentLayout.Children.Add(grdHeader);

            // Results
            contVoiceTestResults = new ContentView();
            contVoiceTestResults.VerticalOptions = LayoutOptions.FillAndExpand;
            contVoiceTestResults.SetBinding(IsVisibleProperty, "HasResults");

            var resultsLayout = new StackLayout();
            resultsLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            resultsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            lstVoiceTestResults = new ListView(ListViewCachingStrategy.RecycleElement);
            lstVoiceTestResults.Margin = new Thickness(0d, -10d, 0d, 0d);
            lstVoiceTestResults.HasUnevenRows = true;
            lstVoiceTestResults.SetBinding(ListView.ItemsSourceProperty, "VoiceTestResults");
            lstVoiceTestResults.VerticalOptions = LayoutOptions.FillAndExpand;
            lstVoiceTestResults.HorizontalOptions = LayoutOptions.FillAndExpand;
            lstVoiceTestResults.BackgroundColor = Color.FromRgb(242, 242, 246);
            lstVoiceTestResults.SeparatorColor = Color.FromRgb(242, 242, 246);
            lstVoiceTestResults.Footer = new Label();
            lstVoiceTestResults.ItemTemplate = new DataTemplate(new SiteZoneCellTemplate { root = this }.LoadDataTemplate);
            resultsLayout.Children.Add(lstVoiceTestResults);

            var resultsFooter = new StackLayout();
            resultsFooter.VerticalOptions = LayoutOptions.End;
            resultsFooter.HorizontalOptions = LayoutOptions.FillAndExpand;

            var completeLayout = new StackLayout();
            completeLayout.SetBinding(IsVisibleProperty, "AllSitesReady");
            completeLayout.Padding = new Thickness(20d, 10d, 20d, 20d);

            var completeLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(completeLabel, true);
            completeLabel.Text = Translate("VoiceTestComplete");
            completeLabel.HorizontalTextAlignment = TextAlignment.Center;
            completeLabel.VerticalOptions = LayoutOptions.Start;
            completeLabel.VerticalTextAlignment = TextAlignment.Center;
            completeLabel.Style = GetStyle("lightColorLabel");
            completeLabel.LineBreakMode = LineBreakMode.WordWrap;
            completeLayout.Children.Add(completeLabel);
            resultsFooter.Children.Add(completeLayout);

            var nextButton = new SfButton();
            AutomationProperties.SetIsInAccessibleTree(nextButton, true);
            nextButton.SetBinding(AutomationProperties.NameProperty, "NextButtonText");
            nextButton.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
            nextButton.Style = GetStyle("roundedSolidPinkButton");
            nextButton.WidthRequest = 230d;
            nextButton.SetBinding(SfButton.CommandProperty, "NextCommand");

            var nextButtonLabel = new StaticLabel();
            AutomationProperties.SetIsInAccessibleTree(nextButtonLabel, false);
            nextButtonLabel.SetBinding(Label.TextProperty, "NextButtonText");
            nextButtonLabel.Style = GetStyle("roundedSolidPinkButtonLabel");
            nextButton.Content = nextButtonLabel;
            resultsFooter.Children.Add(nextButton);

            resultsLayout.Children.Add(resultsFooter);
            contVoiceTestResults.Content = resultsLayout;
            contentLayout.Children.Add(contVoiceTestResults);

            // No sites
            vwNoSites = new ContentView();
            AutomationProperties.SetIsInAccessibleTree(vwNoSites, false);
            vwNoSites.AutomationId = "contNoSites";
            vwNoSites.HorizontalOptions = LayoutOptions.FillAndExpand;
            vwNoSites.VerticalOptions = LayoutOptions.FillAndExpand;
            vwNoSites.SetBinding(IsVisibleProperty, "HasNoSites");

            var noSitesGrid = new Grid();
            noSitesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            noSitesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var noSitesImage = new CachedImage();
            noSitesImage.Source = "gr_no_hub";
            noSitesImage.HorizontalOptions = LayoutOptions.Center;
            noSitesImage.Aspect = Aspect.AspectFit;
            noSitesImage.VerticalOptions = LayoutOptions.End;
            noSitesImage.Margin = new Thickness(0d, 0d, 0d, 40d);
            noSitesGrid.Children.Add(noSitesImage);

            var noSitesText = new StackLayout();
            Grid.SetRow(noSitesText, 1);
            noSitesText.Padding = new Thickness(50d, 0d, 50d, 0d);
            noSitesText.HorizontalOptions = LayoutOptions.FillAndExpand;
            noSitesText.VerticalOptions = LayoutOptions.FillAndExpand;

            var noSitesTitle = new Label();
            AutomationProperties.SetIsInAccessibleTree(noSitesTitle, true);
            noSitesTitle.Text = Translate("NoSiteFoundUppercase");
            noSitesTitle.HorizontalOptions = LayoutOptions.Center;
            noSitesTitle.HorizontalTextAlignment = TextAlignment.Center;
            noSitesTitle.Style = GetStyle("boldLightColorLabel");
            noSitesText.Children.Add(noSitesTitle);

            var noSitesDetail = new Label();
            AutomationProperties.SetIsInAccessibleTree(noSitesDetail, true);
            noSitesDetail.Text = Translate("NoSitesVoiceReadiness");
            noSitesDetail.HorizontalOptions = LayoutOptions.FillAndExpand;
            noSitesDetail.VerticalOptions = LayoutOptions.FillAndExpand;
            noSitesDetail.HorizontalTextAlignment = TextAlignment.Center;
            noSitesDetail.Style = GetStyle("lightColorLabel");
            noSitesText.Children.Add(noSitesDetail);

            noSitesGrid.Children.Add(noSitesText);
            vwNoSites.Content = noSitesGrid;
            contentLayout.Children.Add(vwNoSites);

            // Error
            contError = new ContentView();
            AutomationProperties.SetIsInAccessibleTree(contError, false);
            contError.AutomationId = "contError";
            contError.HorizontalOptions = LayoutOptions.FillAndExpand;
            contError.VerticalOptions = LayoutOptions.FillAndExpand;
            contError.SetBinding(IsVisibleProperty, "ErrorRunningTest");

            var errorGrid = new Grid();
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var errorImage = new CachedImage();
            errorImage.Source = "gr_pop_hub_error";
            errorImage.HorizontalOptions = LayoutOptions.Center;
            errorImage.Aspect = Aspect.AspectFit;
            errorImage.VerticalOptions = LayoutOptions.End;
            errorImage.Margin = new Thickness(0d, 0d, 0d, 40d);
            errorGrid.Children.Add(errorImage);

            var errorText = new StackLayout();
            Grid.SetRow(errorText, 1);
            errorText.Padding = new Thickness(50d, 0d, 50d, 0d);
            errorText.HorizontalOptions = LayoutOptions.FillAndExpand;
            errorText.VerticalOptions = LayoutOptions.FillAndExpand;

            var errorTitle = new Label();
            AutomationProperties.SetIsInAccessibleTree(errorTitle, true);
            errorTitle.Text = Translate("CouldNotRunVoiceReadinessTest");
            errorTitle.HorizontalOptions = LayoutOptions.Center;
            errorTitle.HorizontalTextAlignment = TextAlignment.Center;
            errorTitle.Style = GetStyle("boldLightColorLabel");
            errorText.Children.Add(errorTitle);

            var errorDetail = new Label();
            AutomationProperties.SetIsInAccessibleTree(errorDetail, true);
            errorDetail.Text = Translate("CouldNotRunVoiceReadinessTestDetail");
            errorDetail.HorizontalOptions = LayoutOptions.FillAndExpand;
            errorDetail.VerticalOptions = LayoutOptions.FillAndExpand;
            errorDetail.HorizontalTextAlignment = TextAlignment.Center;
            errorDetail.Style = GetStyle("lightColorLabel");
            errorText.Children.Add(errorDetail);

            var errorButtonLayout = new StackLayout();
            errorButtonLayout.VerticalOptions = LayoutOptions.End;
            errorButtonLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            var runTestAgainButton = new SfButton();
            runTestAgainButton.AutomationId = "btnRunTestAgain";
            AutomationProperties.SetIsInAccessibleTree(runTestAgainButton, true);
            runTestAgainButton.SetValue(AutomationProperties.NameProperty, Translate("RunTestAgain"));
            runTestAgainButton.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToSelect"));
            runTestAgainButton.Style = GetStyle("roundedSolidPinkButton");
            runTestAgainButton.WidthRequest = 230d;
            runTestAgainButton.SetBinding(SfButton.CommandProperty, "RunTestAgainCommand");

            var runTestAgainLabel = new StaticLabel();
            AutomationProperties.SetIsInAccessibleTree(runTestAgainLabel, false);
            runTestAgainLabel.Text = Translate("RunTestAgain");
            runTestAgainLabel.Style = GetStyle("roundedSolidPinkButtonLabel");
            runTestAgainButton.Content = runTestAgainLabel;

            errorButtonLayout.Children.Add(runTestAgainButton);
            errorText.Children.Add(errorButtonLayout);
            errorGrid.Children.Add(errorText);
            contError.Content = errorGrid;
            contentLayout.Children.Add(contError);

            roundedCornerView.Children.Add(contentLayout);
            mainLayout.Children.Add(roundedCornerView);
            Content = mainLayout;
        }

        private static Style GetStyle(string key)
        {
            // Throws if the key is missing from the application resources or does not hold a
            // Style.
            return (Style)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object TranslateForScreenReader(string key)
        {
            // Returns object, not string, because callers pass it straight to SetValue.
            return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }
    }
}
