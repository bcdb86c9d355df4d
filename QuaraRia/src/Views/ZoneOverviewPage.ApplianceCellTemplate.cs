/*
 * Builds the list cell for one appliance entirely in code, as a nested helper of the page that
 * holds that page for resource lookup and command binding. LoadDataTemplate fetches styles and a
 * converter through FindResource, then assembles a two-column root grid. On the left is an info
 * grid with an icon, an error overlay and two text labels; on the right is a tappable options
 * frame. Most bindings resolve against the cell's item (FriendlyName, ProductModelName,
 * IsConnected). The tap command is the exception: it resolves against the page's binding context.
 */
using QuaraRia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Controls;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    public partial class ZoneOverviewPage : GradientContentPage, INavigationAware
    {
        private sealed class ApplianceCellTemplate
        {
            /// <summary>
            /// Owning page; FindResource searches its resources first, and it is the source for the
            /// tap command binding.
            /// </summary>
            private readonly ZoneOverviewPage page;

            public ApplianceCellTemplate(ZoneOverviewPage page)
            {
                this.page = page;
            }

            /// <summary>
            /// Each call builds a fresh, independent view tree, so no controls are shared between
            /// cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // A key missing from both dictionaries, or a resource of another type, leaves the
                // variable null through the as cast, so the control keeps its default look.
                var listTitleTextNoMargin = FindResource("listTitleTextNoMargin") as Style;
                var listSubtitleText = FindResource("listSubtitleText") as Style;
                var negateBooleanConverter = FindResource("NegateBooleanConverter") as IValueConverter;
                var transparentFrame = FindResource("transparentFrame") as Style;

                var applianceIcon = new CachedImage
                {
                    Source = "ic_panel",
                    AutomationId = "imgApplianceIcon",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Child visuals are hidden from screen readers so that the info grid and options
                // frame are announced as single elements.
                AutomationProperties.SetIsInAccessibleTree(applianceIcon, false);
                // Spanning both 34-unit rows centres the icon within the 68-unit cell height in
                // column 0.
                Grid.SetRowSpan(applianceIcon, 2);

                var applianceError = new CachedImage
                {
                    AutomationId = "imgApplianceError",
                    Source = "ic_danger_yellow",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                AutomationProperties.SetIsInAccessibleTree(applianceError, false);
                // Shares column 0 and both rows with the icon. It is added after the icon in
                // Children, so it draws on top of it.
                Grid.SetRowSpan(applianceError, 2);
                // The negating converter shows the warning only when IsConnected is false.
                applianceError.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnected", converter: negateBooleanConverter));

                var friendlyNameLabel = new Label
                {
                    Style = listTitleTextNoMargin,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                AutomationProperties.SetIsInAccessibleTree(friendlyNameLabel, false);
                friendlyNameLabel.SetBinding(Label.TextProperty, new Binding("FriendlyName"));

                var productModelLabel = new Label
                {
                    Style = listSubtitleText,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                AutomationProperties.SetIsInAccessibleTree(productModelLabel, false);
                productModelLabel.SetBinding(Label.TextProperty, new Binding("ProductModelName"));

                var textStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 4,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Children =
                    {
                        friendlyNameLabel,
                        productModelLabel
                    }
                };
                // Column 1 is the star column, taking whatever width remains after the fixed
                // 74-unit icon column.
                Grid.SetColumn(textStack, 1);
                Grid.SetRowSpan(textStack, 2);

                // Opaque white background, from RGBA components 1, 1, 1, 1.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1, 1, 1, 1),
                    RowDefinitions =
                    {
                        new RowDefinition {Height = 34},
                        new RowDefinition {Height = 34}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = 74},
                        new ColumnDefinition {Width = GridLength.Star}
                    },
                    Children =
                    {
                        applianceIcon,
                        applianceError,
                        textStack
                    }
                };
                // Placed in the root's first, star-width column and stretched across both root
                // rows.
                Grid.SetRowSpan(grid, 2);
                AutomationProperties.SetIsInAccessibleTree(grid, true);
                // The screen reader name joins both texts with a space; FriendlyName "Kitchen" and
                // ProductModelName "X1" give "Kitchen X1".
                grid.SetBinding(AutomationProperties.NameProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding("FriendlyName"),
                        new Binding("ProductModelName")
                    },
                    StringFormat = "{0} {1}"
                });

                var image = new CachedImage
                {
                    Source = "ic_small_dots",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var frame = new Frame
                {
                    AutomationId = "btnApplianceOptions",
                    Style = transparentFrame,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Content = image
                };
                AutomationProperties.SetIsInAccessibleTree(frame, true);
                frame.SetBinding(AutomationProperties.NameProperty, new Binding("FriendlyName"));
                // The translated help text is evaluated once, when the template is built, and
                // stored as a fixed value rather than a binding.
                frame.SetValue(AutomationProperties.HelpTextProperty,
                    ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToOpenHeaterSettings" }).ProvideValue(null));
                // Column 1 of the root is the fixed 60-unit column, so the options frame sits at
                // the right edge.
                Grid.SetColumn(frame, 1);
                Grid.SetRowSpan(frame, 2);

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The path goes through the page's BindingContext, so the command is looked up on
                // the page's view model instead of on the appliance item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenApplianceContextCommand", source: page));
                // The "." path passes the cell's own item as the command parameter, so the command
                // knows which appliance was tapped.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                frame.GestureRecognizers.Add(tapGestureRecognizer);

                // The star column holds the info grid and the 60-unit column holds the options
                // frame; the two 34-unit rows give a 68-unit cell.
                var root = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition {Height = 34},
                        new RowDefinition {Height = 34}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = 60}
                    },
                    Children =
                    {
                        grid,
                        frame
                    }
                };

                return new ViewCell { View = root };
            }

            /// <summary>
            /// Page resources are checked before application resources, so a page key shadows an
            /// application key with the same name. The method returns null when neither dictionary
            /// has the key or when either owner or dictionary is unavailable.
            /// </summary>
            private object FindResource(string key)
            {
                if (page != null && page.Resources != null && page.Resources.TryGetValue(key, out var value))
                    return value;

                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                return null;
            }
        }
    }
}
