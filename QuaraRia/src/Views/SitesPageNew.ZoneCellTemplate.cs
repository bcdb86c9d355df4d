/*
 * Builds in code the list cell for one zone: a ViewCell whose outer two-row, two-column grid holds
 * a zone block on the left and, on the right, override and mode icons, a mode label and a
 * transparent tap frame. Every visual binds to properties of the cell's binding context, mostly
 * through converters looked up by key. A few bindings and the tap command read from the binding
 * context of the element named "Page" instead. LoadDataTemplate needs parentValues assigned first,
 * because both lookup helpers walk that array.
 */
using QuaraRia.Common.Utils;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    public partial class SitesPageNew : ContentPage
    {
        private sealed partial class ZoneCellTemplate
        {
            /// <summary>
            /// Chain of parent objects searched by FindReference and FindResource, in array order;
            /// the first match wins when several define the same name or key. It must be non-null
            /// before LoadDataTemplate runs, since a foreach over null throws.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                // Used as the explicit binding source for values that belong to the page rather
                // than to the zone item; it is null when no parent's name scope contains "Page".
                var page = FindReference("Page");

                // All three extensions are evaluated once with ProvideValue(null) further down.
                // The resulting help texts and "Until" parameter are fixed when the template loads
                // and are not re-evaluated per item.
                IMarkupExtension selectHelp = new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" };
                IMarkupExtension until = new TranslateExtension { Text = "Until" };
                IMarkupExtension changeModeHelp = new TranslateScreenReaderExtension { Text = "DoubleTapToChangeZoneMode" };

                var zoneIcon = new CachedImage
                {
                    AutomationId = "icoIcon",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                zoneIcon.SetBinding(CachedImage.SourceProperty, new Binding("Icon"));
                // Spans both rows of column 0, the fixed 74-unit icon column of zoneGrid.
                Grid.SetRowSpan(zoneIcon, 2);

                var zoneErrorIcon = new CachedImage
                {
                    AutomationId = "icoZoneError",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // This icon occupies the same cell as zoneIcon and comes after it in Children, so
                // it draws on top. It stays out of the accessible tree because zoneGrid announces
                // the whole block.
                AutomationProperties.SetIsInAccessibleTree(zoneErrorIcon, false);
                Grid.SetRowSpan(zoneErrorIcon, 2);
                zoneErrorIcon.SetBinding(CachedImage.SourceProperty, new Binding("DirectAppliances",
                    converter: (IValueConverter)FindResource("ZoneAppliancesToWarningIconConverter")));

                var zoneNameLabel = new Label
                {
                    AutomationId = "lblZoneName",
                    Style = (Style)FindResource("listTitleTextNoMargin")
                };
                // The labels are hidden individually because their content is already part of the
                // composed accessible name set on zoneGrid.
                AutomationProperties.SetIsInAccessibleTree(zoneNameLabel, false);
                zoneNameLabel.SetBinding(Label.TextProperty, new Binding("ZoneName"));

                var zoneSubtitleLabel = new Label
                {
                    AutomationId = "lblZoneSubtitle",
                    Style = (Style)FindResource("listSubtitleText")
                };
                AutomationProperties.SetIsInAccessibleTree(zoneSubtitleLabel, false);
                // The temperature subtitle appears only for zones with appliances, like the
                // right-hand icon and mode stacks.
                zoneSubtitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAppliances"));
                zoneSubtitleLabel.SetBinding(Label.TextProperty, new Binding("DirectZoneSetting",
                    converter: (IValueConverter)FindResource("ModeToTempStringConverter")));

                var zoneTextStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 4,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 15, 0, 15),
                    Children = { zoneNameLabel, zoneSubtitleLabel }
                };
                Grid.SetColumn(zoneTextStack, 1);
                Grid.SetRowSpan(zoneTextStack, 2);

                var zoneGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(74) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Children = { zoneIcon, zoneErrorIcon, zoneTextStack }
                };
                // This span applies in the outer rowGrid, so the zone block fills both rows of its
                // column 0.
                Grid.SetRowSpan(zoneGrid, 2);
                AutomationProperties.SetIsInAccessibleTree(zoneGrid, true);
                zoneGrid.SetValue(AutomationProperties.HelpTextProperty, selectHelp.ProvideValue(null));
                // The accessible name joins six values into "{0}, {1} {2}, {3}, {4} {5}". These
                // are the zone name, the page's SetToText, the spoken form of the mode, the page's
                // AtText, the temperature string, and the next-period text converted with the
                // translated "Until" as parameter.
                zoneGrid.SetBinding(AutomationProperties.NameProperty, new MultiBinding
                {
                    StringFormat = "{0}, {1} {2}, {3}, {4} {5}",
                    Bindings =
                    {
                        new Binding("ZoneName"),
                        new Binding("BindingContext.SetToText", source: page),
                        new Binding("DirectZoneSetting",
                            converter: (IValueConverter)FindResource("ZoneModeToVoiceConverter")),
                        new Binding("BindingContext.AtText", source: page),
                        new Binding("DirectZoneSetting",
                            converter: (IValueConverter)FindResource("ModeToTempStringConverter")),
                        new Binding("DirectZoneSetting.NextPeriodString",
                            converter: (IValueConverter)FindResource("UntilPeriodVoiceConverter"),
                            converterParameter: until.ProvideValue(null))
                    }
                });

                var overrideIcon = new CachedImage
                {
                    AutomationId = "imgZoneOverrideIcon",
                    Aspect = Aspect.AspectFit
                };
                AutomationProperties.SetIsInAccessibleTree(overrideIcon, false);
                // The override and mode icons both read DirectZoneSetting but use different
                // converters, so one setting object drives both images.
                overrideIcon.SetBinding(CachedImage.SourceProperty, new Binding("DirectZoneSetting",
                    converter: (IValueConverter)FindResource("OverrideToIconConverter")));

                var modeIcon = new CachedImage
                {
                    AutomationId = "imgZoneModeIcon",
                    Aspect = Aspect.AspectFit
                };
                AutomationProperties.SetIsInAccessibleTree(modeIcon, false);
                modeIcon.SetBinding(CachedImage.SourceProperty, new Binding("DirectZoneSetting",
                    converter: (IValueConverter)FindResource("ModeToIconConverter")));

                var iconStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Spacing = 10,
                    Padding = new Thickness(0, 15, 10, 0),
                    Children = { overrideIcon, modeIcon }
                };
                // Sits in column 1, row 0 of rowGrid, the auto-width column, aligned to the end.
                Grid.SetColumn(iconStack, 1);
                iconStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAppliances"));

                var zoneModeLabel = new Label
                {
                    AutomationId = "lblZoneMode",
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Style = (Style)FindResource("darkColorLabel"),
                    TextColor = new Color(0.35686275362968445, 0.43529412150382996, 0.5058823823928833, 1)
                };
                AutomationProperties.SetIsInAccessibleTree(zoneModeLabel, false);
                zoneModeLabel.SetBinding(Label.TextProperty, new Binding("DirectZoneSetting",
                    converter: (IValueConverter)FindResource("ModeToStringConverter")));

                var modeStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 10, 15),
                    Children = { zoneModeLabel }
                };
                // Row 1, column 1 places the mode text under the icon stack in the right column.
                Grid.SetColumn(modeStack, 1);
                Grid.SetRow(modeStack, 1);
                modeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAppliances"));

                var overrideTap = new TapGestureRecognizer();
                // A tap runs the page's OpenNowOverridePopupCommand with this zone's Id as the
                // parameter, so one command on the page serves every cell.
                overrideTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenNowOverridePopupCommand", source: page));
                overrideTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));

                var overrideFrame = new Frame
                {
                    HasShadow = false,
                    Style = (Style)FindResource("transparentFrame"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // Spans both rows of column 1. It is added last to rowGrid, so it lies over the
                // icon and mode stacks and receives their taps.
                Grid.SetRowSpan(overrideFrame, 2);
                Grid.SetColumn(overrideFrame, 1);
                // Zones without appliances drop out of the accessible tree and are disabled, so
                // their tap does not fire.
                overrideFrame.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, new Binding("HasAppliances"));
                overrideFrame.SetBinding(AutomationProperties.NameProperty, new Binding("ZoneName"));
                overrideFrame.SetValue(AutomationProperties.HelpTextProperty, changeModeHelp.ProvideValue(null));
                overrideFrame.SetBinding(VisualElement.IsEnabledProperty, new Binding("HasAppliances"));
                overrideFrame.GestureRecognizers.Add(overrideTap);

                // Column 0 stretches for the zone block, and column 1 sizes to the widest of the
                // right-hand stacks.
                var rowGrid = new Grid
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0, 0, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Children = { zoneGrid, iconStack, modeStack, overrideFrame }
                };

                // The grid is wrapped in a ViewCell and returned as object for the caller to use
                // as the template's content.
                return new ViewCell { View = rowGrid };
            }

            /// <summary>
            /// Returns the first object found by name in the name scope of any BindableObject in
            /// parentValues. Parents without a name scope are skipped through the null-conditional
            /// call, and the result is null when nothing matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable && NameScope.GetNameScope(bindable)?.FindByName(name) is object found)
                        return found;
                }
                return null;
            }

            /// <summary>
            /// Checks only each VisualElement's own Resources dictionary, in parentValues order,
            /// then falls back to the application's resources, returning null if the key is absent
            /// everywhere. Callers cast the result, so a missing key gives a null style or
            /// converter, while a resource of the wrong type throws InvalidCastException.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                return null;
            }
        }
    }
}
