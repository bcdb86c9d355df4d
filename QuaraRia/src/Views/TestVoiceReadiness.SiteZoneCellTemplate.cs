/*
 * Builds, in code, the list cell for the voice readiness test page, where each bound item is shown
 * either as a site or as a zone. One grid holds a site section and a zone section in the same
 * cell, and bindings on IsSite show one and hide the other. Styles and converters come from
 * Resource, which looks in the page's resources before the application's. Text comes from
 * translation markup extensions that run once, when the cell is built. The root field must be set
 * before LoadDataTemplate runs, because the site-name handler, every resource lookup and the
 * picker command binding all go through it.
 */
using QuaraRia.Common.Utils;
using FFImageLoading.Forms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    public partial class TestVoiceReadiness : ContentPage
    {
        private sealed partial class SiteZoneCellTemplate
        {
            /// <summary>
            /// The owning page. It must be assigned before LoadDataTemplate is called, since
            /// building the cell dereferences it for resources, the TextChanged subscription and
            /// the OpenPickerCommand binding source.
            /// </summary>
            internal TestVoiceReadiness root;

            /// <summary>
            /// Each call builds a new, independent element tree with its own name scope, so every
            /// cell can register the same three names without clashing.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // The scope is attached to the cell itself, so the names registered at the end of
                // this method resolve per cell instance and not on the page.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

                // The grid has one row and one column, so the site section, the zone section and
                // the separator all sit in the same cell and overlap. The visibility bindings
                // decide what is actually seen.
                var layout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#F2F2F6"),
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                };
                // An Auto height lets the single row size to whichever section is visible for the
                // current item.
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Site row
                var siteLayout = new Grid
                {
                    Margin = new Thickness(0, 10, 2, 0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White,
                };
                // The site section shows only when IsSite is true. The zone section binds the
                // negated value, so for any boolean exactly one of the two is visible.
                siteLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSite");

                var siteStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Spacing = 0,
                };

                var siteHeader = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(14, 0, 14, 0),
                };
                // The header is the element screen readers announce, reading SiteName with help
                // text derived from SiteIsErrorOrHasAtLeast1Error. The name label inside it is
                // kept out of the tree so the name isn't read twice.
                AutomationProperties.SetIsInAccessibleTree(siteHeader, true);
                siteHeader.SetBinding(AutomationProperties.NameProperty, "SiteName");
                siteHeader.SetBinding(AutomationProperties.HelpTextProperty, new Binding("SiteIsErrorOrHasAtLeast1Error", converter: Resource<IValueConverter>("ErrorToHelpTextConverter")));
                siteHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                siteHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // This white box sits in column 0 with a fixed height of 68, which gives the
                // header its minimum height. The name stack added next shares that column and
                // overlays it.
                siteHeader.Children.Add(new BoxView { BackgroundColor = Color.White, HeightRequest = 68 });

                var siteNameStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                };
                var siteNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.FromHex("#5B6F81"),
                    FontAttributes = FontAttributes.Bold,
                    AutomationId = "lblGroup",
                };
                AutomationProperties.SetIsInAccessibleTree(siteNameLabel, false);
                siteNameLabel.SetBinding(Label.TextProperty, "SiteName");
                siteNameStack.Children.Add(siteNameLabel);
                siteHeader.Children.Add(siteNameStack);

                var siteStatusStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                };
                // The status goes in the second of two equal star columns and aligns to its end,
                // so it sits at the right edge of the header.
                Grid.SetColumn(siteStatusStack, 1);

                var siteStatusIcon = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    AutomationId = "btnSiteIcon",
                };
                // The icon, and the label's text and colour below it, all derive from
                // SiteHasAtLeast1Error through separate converters, so the three change together.
                siteStatusIcon.SetBinding(CachedImage.SourceProperty, new Binding("SiteHasAtLeast1Error", converter: Resource<IValueConverter>("VoiceTestSiteErrorToIconConverter")));
                siteStatusStack.Children.Add(siteStatusIcon);

                var siteStatusLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                };
                AutomationProperties.SetIsInAccessibleTree(siteStatusLabel, true);
                siteStatusLabel.SetBinding(Label.TextProperty, new Binding("SiteHasAtLeast1Error", converter: Resource<IValueConverter>("VoiceTestSiteErrorToTextConverter")));
                siteStatusLabel.SetBinding(Label.TextColorProperty, new Binding("SiteHasAtLeast1Error", converter: Resource<IValueConverter>("VoiceTestErrorToColorConverter")));
                siteStatusStack.Children.Add(siteStatusLabel);
                siteHeader.Children.Add(siteStatusStack);

                siteStack.Children.Add(siteHeader);
                // A 4-unit strip in the page background colour separates the header from the
                // blocks below it.
                siteStack.Children.Add(new BoxView { BackgroundColor = Color.FromHex("#F2F2F6"), HeightRequest = 4 });

                var siteRenameLayout = new StackLayout { Padding = new Thickness(14, 0, 14, 7) };
                // The rename block appears only when the site itself is in error (IsError). This
                // differs from the header status, which reflects SiteHasAtLeast1Error.
                siteRenameLayout.SetBinding(VisualElement.IsVisibleProperty, "IsError");

                var siteErrorNameStack = new StackLayout
                {
                    Padding = new Thickness(0, 10, 0, 7),
                    VerticalOptions = LayoutOptions.Center,
                };
                var siteErrorNameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = Resource<Style>("userListTitleText"),
                };
                AutomationProperties.SetIsInAccessibleTree(siteErrorNameLabel, true);
                siteErrorNameLabel.SetBinding(Label.TextProperty, "SiteName");
                // The name's colour follows IsError through the same colour converter the header
                // status uses.
                siteErrorNameLabel.SetBinding(Label.TextColorProperty, new Binding("IsError", converter: Resource<IValueConverter>("VoiceTestErrorToColorConverter")));
                siteErrorNameStack.Children.Add(siteErrorNameLabel);
                siteRenameLayout.Children.Add(siteErrorNameStack);

                var siteNameInputLayout = new SfTextInputLayout
                {
                    Margin = new Thickness(0, 0, 0, 15),
                    Style = Resource<Style>("sfRoundedEntry"),
                };
                // MaxLength caps a typed site name at 20 characters. Translate returns object,
                // hence the cast.
                var txtSiteName = new Entry
                {
                    Placeholder = (string)Translate("EnterASiteName"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Resource<Style>("roundedEntry"),
                    MaxLength = 20,
                };
                AutomationProperties.SetIsInAccessibleTree(txtSiteName, true);
                // Every cell's entry is wired to the same page method, which receives the entry as
                // sender. The handler is attached before the NewSiteName binding, so a text change
                // pushed in by that binding raises it as well as typing.
                txtSiteName.TextChanged += root.TxtSiteName_TextChanged;
                txtSiteName.SetBinding(Entry.TextProperty, "NewSiteName");
                // The entry becomes the input of the styled SfTextInputLayout, which draws the
                // rounded container around it.
                siteNameInputLayout.InputView = txtSiteName;
                siteRenameLayout.Children.Add(siteNameInputLayout);

                var quickTipLabel = new Label
                {
                    Text = (string)Translate("SiteNameQuickTip"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = Resource<Style>("lightColorLabel"),
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                AutomationProperties.SetIsInAccessibleTree(quickTipLabel, true);
                siteRenameLayout.Children.Add(quickTipLabel);
                siteStack.Children.Add(siteRenameLayout);

                var noZonesLayout = new StackLayout
                {
                    Padding = new Thickness(14, 10, 14, 10),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                };
                // The "no zones" message depends only on SiteHasNoZones, independent of IsError,
                // so it can show together with the rename block.
                noZonesLayout.SetBinding(VisualElement.IsVisibleProperty, "SiteHasNoZones");
                var noZonesLabel = new Label
                {
                    Text = (string)Translate("NoZonesInSite"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = Resource<Style>("lightColorLabel"),
                };
                AutomationProperties.SetIsInAccessibleTree(noZonesLabel, true);
                noZonesLayout.Children.Add(noZonesLabel);
                siteStack.Children.Add(noZonesLayout);

                siteLayout.Children.Add(siteStack);
                layout.Children.Add(siteLayout);

                // Zone row
                var zoneLayout = new Grid
                {
                    Padding = new Thickness(14, 10, 14, 10),
                    Margin = new Thickness(0, 0, 0, 1),
                    BackgroundColor = Color.White,
                };
                // The zone section shows for every item whose IsSite is false.
                zoneLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSite", converter: Resource<IValueConverter>("NegateBooleanConverter")));
                // This 48-high white box sets the minimum height of a zone row. The zone stack
                // overlays it in the same grid cell.
                zoneLayout.Children.Add(new BoxView { BackgroundColor = Color.White, HeightRequest = 48 });

                var zoneStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                };
                // When the zone is in error, the stack stops being an accessible element itself.
                // The picker frame inside it then carries its own name and help text.
                zoneStack.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, new Binding("IsError", converter: Resource<IValueConverter>("NegateBooleanConverter")));
                zoneStack.SetBinding(AutomationProperties.NameProperty, "ZoneName");
                zoneStack.SetBinding(AutomationProperties.HelpTextProperty, new Binding("IsError", converter: Resource<IValueConverter>("ErrorToHelpTextConverter")));

                var zoneNameStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                };
                var nameYourZone = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = Resource<Style>("userListTitleText"),
                };
                // The label is hidden from screen readers because the enclosing stack already
                // announces ZoneName.
                AutomationProperties.SetIsInAccessibleTree(nameYourZone, false);
                nameYourZone.SetBinding(Label.TextProperty, "ZoneName");
                nameYourZone.SetBinding(Label.TextColorProperty, new Binding("IsError", converter: Resource<IValueConverter>("VoiceTestErrorToColorConverter")));
                zoneNameStack.Children.Add(nameYourZone);
                zoneStack.Children.Add(zoneNameStack);

                var zonePickerLayout = new Grid
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                };
                // The picker appears only for zones in error.
                zonePickerLayout.SetBinding(VisualElement.IsVisibleProperty, "IsError");
                zonePickerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // InputTransparent lets touches pass through, so the text field only displays a
                // value and the frame laid over it takes the tap. The trailing arrow is
                // decoration, and the leading image is never visible.
                var zoneNameInputLayout = new SfTextInputLayout
                {
                    Style = Resource<Style>("sfRoundedEntry"),
                    Margin = new Thickness(0, 0, 0, 15),
                    InputTransparent = true,
                    TrailingView = new CachedImage
                    {
                        Source = ImageSource.FromFile("ic_small_arrow"),
                        InputTransparent = true,
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                    },
                    LeadingView = new CachedImage
                    {
                        Source = ImageSource.FromFile("ic_small_arrow"),
                        IsVisible = false,
                    },
                };
                var zoneName = new Entry
                {
                    Placeholder = (string)Translate("SelectAZoneName"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Resource<Style>("roundedEntry"),
                };
                AutomationProperties.SetIsInAccessibleTree(zoneName, false);
                // The entry shows the Name of the item's NewPredefinedZone. The value is chosen
                // through the picker, not typed, because the entry sits under an input-transparent
                // layout and a covering frame.
                zoneName.SetBinding(Entry.TextProperty, "NewPredefinedZone.Name");
                zoneNameInputLayout.InputView = zoneName;
                zonePickerLayout.Children.Add(zoneNameInputLayout);

                // The frame is added after the input layout in the same grid cell, so it sits on
                // top and receives the tap that opens the picker.
                var zonePickerFrame = new Frame
                {
                    Style = Resource<Style>("transparentFrame"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                AutomationProperties.SetIsInAccessibleTree(zonePickerFrame, true);
                zonePickerFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToOpenZoneNamePicker"));

                // The accessible name joins two values with a space. The first is help text from
                // IsError. The second is the entry's current text, passed through
                // SiteAccessibilityConverter with the translated "Selected" as parameter. Because
                // the source is the zoneName entry, the announced name follows whatever the entry
                // displays.
                var zonePickerName = new MultiBinding { StringFormat = "{0} {1}" };
                zonePickerName.Bindings.Add(new Binding("IsError", converter: Resource<IValueConverter>("ErrorToHelpTextConverter")));
                zonePickerName.Bindings.Add(new Binding("Text", converter: Resource<IValueConverter>("SiteAccessibilityConverter"), converterParameter: TranslateScreenReader("Selected"), source: zoneName));
                zonePickerFrame.SetBinding(AutomationProperties.NameProperty, zonePickerName);

                var openPickerTap = new TapGestureRecognizer();
                // The command is resolved on the page's BindingContext, since the cell's own
                // BindingContext is the row item, which is not where OpenPickerCommand lives.
                openPickerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenPickerCommand", source: root));
                // The path "." passes the row item itself, so the page command knows which zone
                // the picker is for.
                openPickerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                zonePickerFrame.GestureRecognizers.Add(openPickerTap);

                zonePickerLayout.Children.Add(zonePickerFrame);
                zoneStack.Children.Add(zonePickerLayout);
                zoneLayout.Children.Add(zoneStack);
                layout.Children.Add(zoneLayout);

                // The separator is a 1-unit line aligned to the bottom of row 0. It overlays
                // whichever section is visible.
                var separator = new BoxView
                {
                    BackgroundColor = Color.FromHex("#ECECEC"),
                    HeightRequest = 1,
                    MinimumHeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                };
                Grid.SetRow(separator, 0);
                Grid.SetColumn(separator, 0);
                layout.Children.Add(separator);

                // Registers the three entries and labels in this cell's scope, giving each a
                // StyleId if it has none.
                RegisterName(nameScope, "txtSiteName", txtSiteName);
                RegisterName(nameScope, "nameYourZone", nameYourZone);
                RegisterName(nameScope, "zoneName", zoneName);

                cell.View = layout;
                return cell;
            }

            /// <summary>
            /// Looks in the page's resources first and falls back to the application's. The value
            /// is fetched once per element at cell creation, and the cast throws
            /// InvalidCastException if the stored value is not a T.
            /// </summary>
            private T Resource<T>(string key)
            {
                if (root.Resources.TryGetValue(key, out var value))
                    return (T)value;
                return (T)Application.Current.Resources[key];
            }

            /// <summary>
            /// Evaluates the translation markup extension by hand with no service provider. Callers
            /// assign the returned value once, so the text stays as produced when the cell was
            /// built.
            /// </summary>
            private static object Translate(string key)
            {
                return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
            }

            /// <summary>
            /// Works the same way for screen-reader strings. The result is used both as a converter
            /// parameter and as a directly set help text.
            /// </summary>
            private static object TranslateScreenReader(string key)
            {
                return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
            }

            private static void RegisterName(Xamarin.Forms.Internals.INameScope scope, string name, Element element)
            {
                scope.RegisterName(name, element);
                // A StyleId that is already set is kept. Only an empty one is filled with the
                // registered name.
                if (element.StyleId == null)
                    element.StyleId = name;
            }
        }
    }
}
