/*
 * Builds a Wi-Fi network list page in code. InitializeComponent fills the page resources first,
 * because the later FindResource calls need them, then creates the header, subtitle, network list
 * and manual-entry sections. Their properties and taps bind by path to the binding context. Small
 * helpers resolve resources, translations, images, tap commands and named elements.
 */
using QuaraRia.Common.Behaviors;
using QuaraRia.Common.Effects;
using QuaraRia.Common.Utils;
using MobileControls.Common.Converters;
using MobileControls.Controls;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WifiList : ContentPage
	{
		public WifiList()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);

			var frequencyConverter = new WifiFrequencyConverter
			{
				FrequencyTwoG = Translate("Frequency2_4"),
				FrequencyFiveG = Translate("Frequency5_0")
			};

			Resources = new ResourceDictionary
			{
				{ "NegateBooleanConverter", new NegateBooleanConverter() },
				{ "BooleanToOpacityConverter", new BooleanToOpacityConverter() },
				{ "WifiFrequencyConverter", frequencyConverter },
				{ "BoolToSemiOpacityConverter", new BooleanToOpacityConverter { TrueOpacity = 1f, FalseOpacity = 0.5f } },
				{ "SignalStrengthConverter", new QuaraRia.Common.Converters.SignalStrengthConverter() }
			};

			SetBinding(IsVisibleProperty, "PageIsActive");

			Page = this;
			Register(nameScope, "Page", this);

			mainLayout = new StackLayout { Style = (Style)FindResource("mainLayout") };
			mainLayout.Effects.Add(new SafeAreaPaddingEffect());
			Register(nameScope, "mainLayout", mainLayout);

			var roundedView = new RoundedCornerView();
			roundedView.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
			roundedView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
			roundedView.SetValue(Layout.PaddingProperty, new Thickness(0));
			roundedView.SetValue(StackLayout.SpacingProperty, 0d);

			var contentLayout = new StackLayout { Style = (Style)FindResource("fullHeightNoSpacing") };
			contentLayout.Effects.Add(new SafeAreaPaddingBottomEffect());

			// Header: back button, title, refresh button and busy indicator
			var headerGrid = new Grid
			{
				Padding = new Thickness(14, 0, 14, 0),
				RowDefinitions = { new RowDefinition { Height = 60 } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = 24 },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 24 }
				}
			};

			var backButton = new Frame
			{
				Style = (Style)FindResource("transparentFrame"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 0
			};
			backButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			backButton.SetValue(AutomationProperties.NameProperty, TranslateForScreenReader("BackButton"));
			backButton.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
			AddTapCommand(backButton, "BackCommand");
			backButton.Content = new FFImageLoading.Forms.CachedImage
			{
				Source = ImageFromFile("ic_back"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			headerGrid.Children.Add(backButton);

			var titleLabel = new Label
			{
				Text = Translate("WiFiList"),
				Style = (Style)FindResource("darkColorPageTitle")
			};
			titleLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			Grid.SetColumn(titleLabel, 1);
			headerGrid.Children.Add(titleLabel);

			var refreshButton = new Frame();
			refreshButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			refreshButton.SetValue(AutomationProperties.NameProperty, TranslateForScreenReader("RefreshButton"));
			refreshButton.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
			Grid.SetColumn(refreshButton, 2);
			refreshButton.SetBinding(OpacityProperty, new Binding("IsRefreshing", converter: (IValueConverter)FindResource("BooleanToOpacityConverter"), converterParameter: "True"));
			refreshButton.Style = (Style)FindResource("transparentFrame");
			refreshButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			refreshButton.VerticalOptions = LayoutOptions.FillAndExpand;
			refreshButton.Padding = 0;
			AddTapCommand(refreshButton, "RefreshCommand");
			icoRefresh = new FFImageLoading.Forms.CachedImage
			{
				Source = ImageFromFile("ic_refresh"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Register(nameScope, "icoRefresh", icoRefresh);
			refreshButton.Content = icoRefresh;
			headerGrid.Children.Add(refreshButton);

			busyindicator1 = new SfBusyIndicator();
			Register(nameScope, "busyindicator1", busyindicator1);
			busyindicator1.SetValue(SfBusyIndicator.ViewBoxHeightProperty, 18);
			busyindicator1.SetValue(SfBusyIndicator.ViewBoxWidthProperty, 18);
			Grid.SetColumn(busyindicator1, 2);
			busyindicator1.SetValue(SfBusyIndicator.TextColorProperty, Color.FromHex("#282831"));
			busyindicator1.VerticalOptions = LayoutOptions.Center;
			busyindicator1.HorizontalOptions = LayoutOptions.Center;
			busyindicator1.SetBinding(SfBusyIndicator.IsBusyProperty, "IsRefreshing");
			busyindicator1.SetBinding(OpacityProperty, new Binding("IsRefreshing", converter: (IValueConverter)FindResource("BooleanToOpacityConverter"), converterParameter: "False"));
			if (Device.RuntimePlatform == Device.iOS)
				busyindicator1.AnimationType = AnimationTypes.SingleCircle;
			else if (Device.RuntimePlatform == Device.Android)
				busyindicator1.AnimationType = AnimationTypes.SlicedCircle;
			headerGrid.Children.Add(busyindicator1);

			contentLayout.Children.Add(headerGrid);

			// Subtitle and link to the device Wi-Fi settings
			var subtitleLayout = new StackLayout { Padding = new Thickness(40, 20, 40, 20) };
			var subtitleInner = new StackLayout { Padding = 0 };

			var subtitleLabel = new Label();
			subtitleLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
			subtitleLabel.SetBinding(Label.TextColorProperty, "SubtitleColor");
			subtitleLabel.Style = (Style)FindResource("lightColorLabel");
			subtitleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
			subtitleLabel.VerticalOptions = LayoutOptions.FillAndExpand;
			subtitleLabel.VerticalTextAlignment = TextAlignment.Center;
			subtitleLabel.HorizontalTextAlignment = TextAlignment.Center;
			subtitleInner.Children.Add(subtitleLabel);

			var settingsLink = new Label();
			settingsLink.SetBinding(IsVisibleProperty, "ShowSettingsLink");
			settingsLink.Text = Translate("OpenWiFiSettings");
			settingsLink.HeightRequest = 55;
			settingsLink.VerticalOptions = LayoutOptions.CenterAndExpand;
			settingsLink.HorizontalOptions = LayoutOptions.CenterAndExpand;
			settingsLink.HorizontalTextAlignment = TextAlignment.Center;
			settingsLink.VerticalTextAlignment = TextAlignment.Center;
			settingsLink.Style = (Style)FindResource("boldColouredHyperlink");
			settingsLink.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			settingsLink.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
			AddTapCommand(settingsLink, "OpenWiFiSettingsCommand");
			subtitleInner.Children.Add(settingsLink);

			subtitleLayout.Children.Add(subtitleInner);
			contentLayout.Children.Add(subtitleLayout);

			// Network list
			var networksGrid = new Grid
			{
				Padding = 0,
				RowSpacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var networksList = new ListView();
			networksList.SetBinding(ListView.SelectedItemProperty, "SelectedNetwork", BindingMode.TwoWay);
			networksList.HasUnevenRows = true;
			networksList.SetBinding(IsVisibleProperty, "IsWiFiEnabled");
			networksList.SetBinding(ListView.ItemsSourceProperty, "WiFiNetworks");
			networksList.VerticalOptions = LayoutOptions.FillAndExpand;
			networksList.HorizontalOptions = LayoutOptions.FillAndExpand;
			networksList.SetBinding(ItemTappedAttached.CommandProperty, "NetworkSelectedCommand");
			networksList.SeparatorColor = Color.FromHex("#ECECEC");
			networksList.BackgroundColor = Color.FromHex("#F2F2F6");
			networksList.Footer = new Label();

			var templateLoader = new NetworkItemTemplate { root = this };
			var networkTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
			templateLoader.parentValues = new object[] { networkTemplate, networksList, networksGrid, contentLayout, roundedView, mainLayout, this };
			networksList.ItemTemplate = networkTemplate;

			networksGrid.Children.Add(networksList);
			contentLayout.Children.Add(networksGrid);

			// Manual entry
			var manualLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 15,
				Padding = new Thickness(40, 15, 40, 10)
			};

			var notListedLabel = new Label();
			notListedLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			notListedLabel.Text = Translate("IfYourNetworkIsNotListedEnterItManually");
			notListedLabel.HorizontalTextAlignment = TextAlignment.Center;
			notListedLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			notListedLabel.VerticalOptions = LayoutOptions.FillAndExpand;
			notListedLabel.Style = (Style)FindResource("lightColorLabel");
			manualLayout.Children.Add(notListedLabel);

			var manualLink = new Label();
			manualLink.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			manualLink.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
			manualLink.Text = Translate("EnterNetworkNameManually");
			manualLink.HeightRequest = 55;
			manualLink.VerticalOptions = LayoutOptions.CenterAndExpand;
			manualLink.HorizontalOptions = LayoutOptions.CenterAndExpand;
			manualLink.HorizontalTextAlignment = TextAlignment.Center;
			manualLink.VerticalTextAlignment = TextAlignment.Center;
			manualLink.Style = (Style)FindResource("boldColouredHyperlink");
			AddTapCommand(manualLink, "SkipToManualEnterCommand");
			manualLayout.Children.Add(manualLink);

			contentLayout.Children.Add(manualLayout);

			roundedView.Children.Add(contentLayout);
			mainLayout.Children.Add(roundedView);
			Content = mainLayout;
		}

		private object FindResource(string key)
		{
			// Page resources win; otherwise the application dictionary's indexer throws if the key
			// is missing there too.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		private static string Translate(string key)
		{
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private static object TranslateForScreenReader(string key)
		{
			return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
		}

		private static ImageSource ImageFromFile(string name)
		{
			return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(name);
		}

		private static void AddTapCommand(View view, string commandPath)
		{
			var tap = new TapGestureRecognizer();
			tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
			view.GestureRecognizers.Add(tap);
		}

		private static void Register(INameScope scope, string name, Element element)
		{
			scope.RegisterName(name, element);
			// An existing StyleId is kept; only unset ones take the registered name.
			if (element.StyleId == null)
				element.StyleId = name;
		}
	}
}
