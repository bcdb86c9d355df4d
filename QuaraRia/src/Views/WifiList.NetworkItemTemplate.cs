/*
 * Builds each row of the page's Wi-Fi network list in code. A row is a ViewCell whose two-row grid
 * shows the signal icon, the SSID, the frequency and a connected mark, next to a dots button that
 * opens the row's options. LoadDataTemplate reads two fields set from outside: root for the
 * command binding and parentValues for style and converter look-ups, so both must be set before it
 * is called. Every look-up goes through Resource, which tries the holders innermost first and then
 * the application. Screen readers meet a row as two items, the network and its options button,
 * because each inner label and icon is hidden from the accessibility tree.
 */
using System.Linq;
using FFImageLoading.Forms;
using QuaraRia.Common.Utils;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// The rest of the page built in WifiList.xaml.cs: the fields its InitializeComponent names, and the row template of
    /// its network list (one Wi-Fi network the phone sees: signal, name, band, whether connected, and its options).
    /// </summary>
    public partial class WifiList : ContentPage
    {
        #region Named elements

        private ContentPage Page;
        private StackLayout mainLayout;
        private CachedImage icoRefresh;
        private SfBusyIndicator busyindicator1;

        #endregion

        /// <summary>
        /// LoadDataTemplate never changes the two fields, so one instance can build any number of
        /// rows; each call returns a new element tree that no other row shares.
        /// </summary>
        private sealed class NetworkItemTemplate
        {
            #region Fields

            /// <summary>The page the list is on (its view model has the options command).</summary>
            internal WifiList root;

            /// <summary>The template and the elements that hold the list, innermost first (for resource look-ups).</summary>
            internal object[] parentValues;

            #endregion

            /// <summary>
            /// Builds one row, bound to a WifiInformation.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var signalIcon = new CachedImage
                {
                    AutomationId = "icoSignal",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Hidden like the other inner elements, so the screen reader announces the network
                // grid once, with the name built below, instead of each piece.
                AutomationProperties.SetIsInAccessibleTree(signalIcon, false);
                // Spans both 34-unit rows of the 63-wide first column, so the icon is centred on
                // the full 68-unit height.
                Grid.SetRowSpan(signalIcon, 2);
                // The converter turns SignalStrength into the image source; its key is resolved
                // through Resource when the row is built.
                signalIcon.SetBinding(CachedImage.SourceProperty, new Binding("SignalStrength", converter: (IValueConverter)Resource("SignalStrengthConverter")));

                // Aligned to End, so the SSID sits just above the row boundary, directly over the
                // details line.
                var ssidLabel = new Label
                {
                    AutomationId = "lblWifiSsid",
                    Style = (Style)Resource("listTitleTextNoMargin"),
                    VerticalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                AutomationProperties.SetIsInAccessibleTree(ssidLabel, false);
                Grid.SetColumn(ssidLabel, 1);
                ssidLabel.SetBinding(Label.TextProperty, new Binding("WifiSsid"));

                var frequencyLabel = new Label
                {
                    AutomationId = "lblWifiFrequency",
                    Style = (Style)Resource("listSubtitleText")
                };
                AutomationProperties.SetIsInAccessibleTree(frequencyLabel, false);
                // Shown only where the item supports displaying its frequency; when it is hidden,
                // the connected label moves to the start of the stack.
                frequencyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFrequencyDisplaySupported"));
                frequencyLabel.SetBinding(Label.TextProperty, new Binding("WifiFrequency", converter: (IValueConverter)Resource("WifiFrequencyConverter")));

                // The text is translated once, when the row is built (ProvideValue with no service
                // provider), so it is not bound and does not change with the item.
                var connectedLabel = new Label
                {
                    AutomationId = "lblConnected",
                    Style = (Style)Resource("listSubtitleText"),
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Connected" }).ProvideValue(null)
                };
                AutomationProperties.SetIsInAccessibleTree(connectedLabel, false);
                connectedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnected"));

                // Puts the frequency and the connected mark side by side, ten units apart, in the
                // second row under the SSID.
                var detailsStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = 10,
                    Children = { frequencyLabel, connectedLabel }
                };
                Grid.SetColumn(detailsStack, 1);
                Grid.SetRow(detailsStack, 1);

                var networkGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 34 },
                        new RowDefinition { Height = 34 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 63 },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Children = { signalIcon, ssidLabel, detailsStack }
                };
                // Fills both rows of rowGrid's first, star-width column; rowGrid gives its 60-wide
                // second column to the options button.
                Grid.SetRowSpan(networkGrid, 2);
                AutomationProperties.SetIsInAccessibleTree(networkGrid, true);
                networkGrid.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToSelect"));
                // The spoken name joins the SSID and the converted frequency with one space, using
                // the same converter as the visible frequency label.
                networkGrid.SetBinding(AutomationProperties.NameProperty, new MultiBinding
                {
                    StringFormat = "{0} {1}",
                    Bindings =
                    {
                        new Binding("WifiSsid"),
                        new Binding("WifiFrequency", converter: (IValueConverter)Resource("WifiFrequencyConverter"))
                    }
                });

                var optionsTap = new TapGestureRecognizer();
                // The row's BindingContext is its network item, so the command is read from the
                // page (root) and its view model instead.
                optionsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenContextCommand", source: root));
                // Passes the row's own item, so the command knows which network's options to open.
                optionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var optionsFrame = new Frame
                {
                    AutomationId = "btnNetworkOptions",
                    Style = (Style)Resource("transparentFrame"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Content = new CachedImage
                    {
                        Source = "ic_small_dots",
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    }
                };
                AutomationProperties.SetIsInAccessibleTree(optionsFrame, true);
                optionsFrame.SetBinding(AutomationProperties.NameProperty, new Binding("WifiSsid"));
                optionsFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
                // The tap is attached to the frame, which fills its whole cell, so the target is
                // larger than the dots image.
                optionsFrame.GestureRecognizers.Add(optionsTap);
                Grid.SetColumn(optionsFrame, 1);
                Grid.SetRowSpan(optionsFrame, 2);

                var rowGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 34 },
                        new RowDefinition { Height = 34 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 60 }
                    },
                    Children = { networkGrid, optionsFrame }
                };
                // The opacity of the whole row follows IsFrequencySupported through the converter
                // named BoolToSemiOpacityConverter.
                rowGrid.SetBinding(VisualElement.OpacityProperty, new Binding("IsFrequencySupported", converter: (IValueConverter)Resource("BoolToSemiOpacityConverter")));

                return new ViewCell { View = rowGrid };
            }

            /// <summary>
            /// A resource of the nearest holder that has it, else of the application.
            /// </summary>
            private object Resource(string key)
            {
                // OfType skips entries that are not visual elements, such as the template; the
                // first holder whose Resources has the key wins, so nearer definitions override
                // outer ones.
                var holder = parentValues.OfType<VisualElement>().FirstOrDefault(e => e.Resources != null && e.Resources.ContainsKey(key));
                // Falls back to the application's resources; a key found nowhere yields null,
                // which the callers' casts pass on as a null style or converter.
                return holder != null ? holder.Resources[key] : Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
            }

            private static object TranslateScreenReader(string key)
            {
                return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
            }
        }
    }
}
