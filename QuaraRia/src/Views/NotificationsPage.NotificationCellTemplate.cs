/*
 * Builds, in code, the list cell for one notification: a ViewCell whose root grid holds a content
 * grid and a trailing options button. LoadDataTemplate creates a new view tree on each call.
 * Per-item values such as IsRead, IsSystem, CreatedOn and ListDisplayedText bind to the cell's
 * binding context. Page-wide state, namely InDeleteMode and NotificationOptionsCommand, binds to
 * the NotificationsPage found in parentValues. Converters and styles are fetched by key through
 * LookupResource, so parentValues has to be filled in before LoadDataTemplate runs.
 */
using System.Linq;
using QuaraRia.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CachedImage = FFImageLoading.Forms.CachedImage;

namespace QuaraRia.Views
{
    public partial class NotificationsPage : ContentPage
    {
        private sealed partial class NotificationCellTemplate
        {
            /// <summary>
            /// Searched in array order, both for the page and for resources. Nothing in this class
            /// assigns it, so it stays null unless set from outside, and then only application
            /// resources are found.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns the finished ViewCell typed as object. The page, the converters and the
            /// styles are resolved once per call and shared by every binding made in this call.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Used both as a binding source and as a converter parameter. It is null when
                // parentValues holds no NotificationsPage.
                var page = FindPage();

                var cell = new ViewCell();

                var rootGrid = new Grid { ColumnSpacing = 0.0 };
                // The same IsRead converter binding is also placed on contentGrid and
                // optionsFrame, so all three surfaces show the same read or unread color.
                rootGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsRead", converter: (IValueConverter)LookupResource("NotificationReadToColorConverter")));
                // A fixed 68-unit row, matched by contentGrid's row. Column 0 (star) takes
                // contentGrid and column 1 (auto) takes the options frame.
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = 68 });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var contentGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0.0, 0.0, 15.0, 0.0)
                };
                // contentGrid is the element a screen reader focuses. The page is passed as the
                // converter parameter, so the help text can depend on page state as well as on
                // IsSelected.
                AutomationProperties.SetIsInAccessibleTree(contentGrid, true);
                contentGrid.SetBinding(AutomationProperties.HelpTextProperty,
                    new Binding("IsSelected",
                        converter: (IValueConverter)LookupResource("DeleteModeHelpTextConverter"),
                        converterParameter: page));
                contentGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsRead", converter: (IValueConverter)LookupResource("NotificationReadToColorConverter")));

                // The converter receives the values in the order the bindings are added below:
                // first the spoken time-ago text, then the item's displayed text.
                var accessibleName = new MultiBinding
                {
                    StringFormat = "{0}{1}",
                    Converter = (IMultiValueConverter)LookupResource("DeleteModeTextConverter"),
                    ConverterParameter = page
                };
                accessibleName.Bindings.Add(new Binding("CreatedOn",
                    converter: (IValueConverter)LookupResource("DateTimeToTimeAgoReaderConverter")));
                accessibleName.Bindings.Add(new Binding("ListDisplayedText"));
                contentGrid.SetBinding(AutomationProperties.NameProperty, accessibleName);

                // Four columns. Column 0 (auto) holds the selection radio, column 1 (60) the
                // 45-unit avatar or logo, column 2 (star) the text, and column 3 (auto) the date.
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = 68 });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Has no Grid.SetColumn call, so it sits in column 0.
                var selectionStack = new StackLayout
                {
                    Padding = new Thickness(0.0),
                    WidthRequest = 40.0,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Bound to the page's binding context, not to the item, so every cell shows or
                // hides its radio together when delete mode changes.
                selectionStack.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.InDeleteMode", source: page));

                var selectionImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                selectionImage.SetBinding(CachedImage.SourceProperty,
                    new Binding("IsSelected", converter: (IValueConverter)LookupResource("SelectedToRadioButtonConverter")));
                selectionStack.Children.Add(selectionImage);
                contentGrid.Children.Add(selectionStack);

                // A 45x45 frame with CornerRadius 23 (about half of 45) draws a round backdrop for
                // the initials. InputTransparent lets taps pass through to the cell.
                var initialFrame = new Frame
                {
                    HasShadow = false,
                    Padding = new Thickness(0.0),
                    Margin = new Thickness(0.0),
                    BorderColor = Color.Transparent,
                    InputTransparent = true,
                    WidthRequest = 45.0,
                    HeightRequest = 45.0,
                    BackgroundColor = Color.FromHex("#F2F2F6"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(initialFrame, 1);
                // Shown for non-system items. systemImage binds to IsSystem without the negation,
                // so each item shows either the initials or the logo.
                initialFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsSystem", converter: (IValueConverter)LookupResource("NegateBooleanConverter")));
                initialFrame.CornerRadius = 23f;
                contentGrid.Children.Add(initialFrame);

                // Shares column 1 with initialFrame and is added after it, so it is drawn on top
                // of the circle.
                var initialLabel = new Label
                {
                    AutomationId = "lblInitals",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                AutomationProperties.SetIsInAccessibleTree(initialLabel, true);
                Grid.SetColumn(initialLabel, 1);
                initialLabel.SetBinding(Label.TextProperty, new Binding("Initial"));
                initialLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsSystem", converter: (IValueConverter)LookupResource("NegateBooleanConverter")));
                initialLabel.Style = (Style)LookupResource("smallInitialLabel");
                contentGrid.Children.Add(initialLabel);

                var systemImage = new CachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("message_logo"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 45.0,
                    HeightRequest = 45.0
                };
                Grid.SetColumn(systemImage, 1);
                systemImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSystem"));
                contentGrid.Children.Add(systemImage);

                var textLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(0.0),
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
                };
                Grid.SetColumn(textLabel, 2);
                // Kept out of the accessible tree because its text is already part of
                // contentGrid's accessible name.
                AutomationProperties.SetIsInAccessibleTree(textLabel, false);
                textLabel.SetBinding(Label.TextProperty, new Binding("ListDisplayedText"));
                textLabel.LineBreakMode = LineBreakMode.TailTruncation;
                textLabel.Style = (Style)LookupResource("listSubtitleText");
                contentGrid.Children.Add(textLabel);

                // A separate accessible element for the date. It uses the reader-friendly time
                // text and the same help-text binding as contentGrid.
                var dateStack = new StackLayout();
                Grid.SetColumn(dateStack, 3);
                dateStack.SetBinding(AutomationProperties.NameProperty,
                    new Binding("CreatedOn", converter: (IValueConverter)LookupResource("DateTimeToTimeAgoReaderConverter")));
                AutomationProperties.SetIsInAccessibleTree(dateStack, true);
                dateStack.SetBinding(AutomationProperties.HelpTextProperty,
                    new Binding("IsSelected",
                        converter: (IValueConverter)LookupResource("DeleteModeHelpTextConverter"),
                        converterParameter: page));
                dateStack.HorizontalOptions = LayoutOptions.CenterAndExpand;
                dateStack.VerticalOptions = LayoutOptions.CenterAndExpand;
                dateStack.Padding = new Thickness(0.0, 0.0, 0.0, 0.0);
                dateStack.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);

                var dateLabel = new Label { VerticalOptions = LayoutOptions.Center };
                AutomationProperties.SetIsInAccessibleTree(dateLabel, false);
                dateLabel.Style = (Style)LookupResource("darkColorLabel");
                // The visible text uses DateTimeToTimeAgoConverter, while the spoken name above
                // uses DateTimeToTimeAgoReaderConverter.
                dateLabel.SetBinding(Label.TextProperty,
                    new Binding("CreatedOn", converter: (IValueConverter)LookupResource("DateTimeToTimeAgoConverter")));
                dateLabel.SetBinding(Label.TextColorProperty,
                    new Binding("IsRead", converter: (IValueConverter)LookupResource("NotificationReadDateColorConverter")));
                dateLabel.LineBreakMode = LineBreakMode.NoWrap;
                dateStack.Children.Add(dateLabel);
                contentGrid.Children.Add(dateStack);

                // Added without a column, so it lands in root column 0.
                rootGrid.Children.Add(contentGrid);

                // Sits in root column 1 and is hidden while the page is in delete mode, the
                // opposite of selectionStack.
                var optionsFrame = new Frame
                {
                    CornerRadius = 0f,
                    HasShadow = false
                };
                AutomationProperties.SetIsInAccessibleTree(optionsFrame, true);
                // Fixed values, not bindings: the screen-reader texts are translated once, when
                // the cell is built.
                optionsFrame.SetValue(AutomationProperties.NameProperty, TranslateScreenReaderText("NotificationOptions"));
                optionsFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReaderText("DoubleTapToActivate"));
                optionsFrame.Style = (Style)LookupResource("transparentFrame");
                optionsFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.InDeleteMode",
                        converter: (IValueConverter)LookupResource("NegateBooleanConverter"),
                        source: page));
                optionsFrame.VerticalOptions = LayoutOptions.FillAndExpand;
                optionsFrame.HorizontalOptions = LayoutOptions.End;
                optionsFrame.WidthRequest = 50.0;
                Grid.SetColumn(optionsFrame, 1);
                optionsFrame.Padding = new Thickness(0.0);
                optionsFrame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsRead", converter: (IValueConverter)LookupResource("NotificationReadToColorConverter")));

                var optionsTap = new TapGestureRecognizer();
                // The command comes from the page's view model. The "." binding passes the
                // notification item itself as the parameter.
                optionsTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.NotificationOptionsCommand", source: page));
                optionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                optionsFrame.GestureRecognizers.Add(optionsTap);

                optionsFrame.Content = new CachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_small_dots"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
                };
                rootGrid.Children.Add(optionsFrame);

                cell.View = rootGrid;
                return cell;
            }

            /// <summary>
            /// Returns the first NotificationsPage in parentValues, or null if the array is null or
            /// holds none.
            /// </summary>
            private NotificationsPage FindPage()
            {
                return parentValues?.OfType<NotificationsPage>().FirstOrDefault();
            }

            /// <summary>
            /// Searches only the VisualElement entries of parentValues, in array order, and falls
            /// back to the application resources. A missing key returns null; the reference casts
            /// at the call sites pass that null on instead of throwing.
            /// </summary>
            private object LookupResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                return null;
            }

            /// <summary>
            /// Builds the markup extension in code and calls ProvideValue with a null service
            /// provider. The result is assigned directly to the property.
            /// </summary>
            private static object TranslateScreenReaderText(string text)
            {
                return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = text }).ProvideValue(null);
            }
        }
    }
}
