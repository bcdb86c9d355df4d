/*
 * Builds in code the list row for one schedule period on ScheduleDetailsPage. The row's own
 * BindingContext is the period item, while the held page is used as a binding source to reach the
 * page's BindingContext (commands, StartsAtText, ForText, DirectSchedule) and its lstPeriods list.
 * A two-column grid puts a tappable period area (mode icon, start time, mode text) on the left and
 * a delete frame on the right. The right frame holds a delete icon and the time-until text. Styles
 * and converters are looked up first in the page's resources and then in the application's.
 */
using System;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.ViewModels;
using FFImageLoading.Forms;
using MobileControls.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    public partial class ScheduleDetailsPage : ContentPage
    {
        private sealed class PeriodCellTemplate
        {
            /// <summary>
            /// Owning page, used as a binding source, as a converter parameter and for resource
            /// lookup.
            /// </summary>
            readonly ScheduleDetailsPage page;

            internal PeriodCellTemplate(ScheduleDetailsPage page)
            {
                this.page = page;
            }

            /// <summary>
            /// Each call builds a fresh ViewCell; the object return type matches the
            /// Func&lt;object&gt; factory that a Xamarin.Forms DataTemplate accepts.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                // Two 34-high rows give a 68-high row, the same height the delete frame requests;
                // the fixed 80-wide right column matches the frame's WidthRequest.
                var layout = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 80 }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 34 },
                        new RowDefinition { Height = 34 }
                    }
                };

                // The 63-wide first column holds the mode icon and the star column holds the two
                // text lines; with no column set, this grid sits in the outer grid's first column.
                var periodGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0, 0, 0, 0),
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
                    }
                };
                Grid.SetRowSpan(periodGrid, 2);
                // The grid is exposed as one accessible element while its icon and labels are
                // hidden, so a screen reader reads the combined name below instead of each child.
                AutomationProperties.SetIsInAccessibleTree(periodGrid, true);
                // The source is the page, so the path runs through the page's BindingContext
                // rather than the period item; the lock state feeds the help text through the
                // converter.
                periodGrid.SetBinding(AutomationProperties.HelpTextProperty,
                    new Binding("BindingContext.DirectSchedule.IsLocked",
                        converter: Resource<IValueConverter>("LockedToTextConverter"),
                        source: page));
                // Six values fill slots {0} to {5} in order: list position, mode text, the page's
                // starts-at text, start time, the page's for-text and the voice duration text.
                periodGrid.SetBinding(AutomationProperties.NameProperty, new MultiBinding
                {
                    StringFormat = "{0} {1} {2} {3}, {4} {5}",
                    Converter = Resource<IMultiValueConverter>("MultiStringConverter"),
                    ConverterParameter = Translate("Period"),
                    Bindings =
                    {
                        new Binding(".",
                            converter: Resource<IValueConverter>("PositionInListConverter"),
                            converterParameter: page.lstPeriods),
                        new Binding("Mode",
                            converter: Resource<IValueConverter>("ScheduleModeToStringConverter"),
                            converterParameter: Translate("Mode")),
                        new Binding("BindingContext.StartsAtText", source: page),
                        new Binding("FormattedStartTime"),
                        new Binding("BindingContext.ForText", source: page),
                        new Binding("FormattedTimeUntilForVoice")
                    }
                });

                var changePeriodTap = new TapGestureRecognizer();
                // Tapping anywhere in the period area runs the page's ChangePeriodCommand with the
                // period item, bound through ".", as its parameter.
                changePeriodTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ChangePeriodCommand", source: page));
                changePeriodTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                periodGrid.GestureRecognizers.Add(changePeriodTap);

                var modeIcon = new CachedImage
                {
                    AutomationId = "icoMode",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                AutomationProperties.SetIsInAccessibleTree(modeIcon, false);
                // With no column set, the icon sits in column 0 and spans both rows, so it is
                // centred against both text lines.
                Grid.SetRowSpan(modeIcon, 2);
                modeIcon.SetBinding(CachedImage.SourceProperty,
                    new Binding("Mode", converter: Resource<IValueConverter>("ScheduleModeToIconConverter")));
                periodGrid.Children.Add(modeIcon);

                var startTimeLabel = new Label
                {
                    Style = Resource<Style>("listTitleTextNoMargin"),
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.End
                };
                AutomationProperties.SetIsInAccessibleTree(startTimeLabel, false);
                // The start time goes in row 0 anchored to the bottom and the mode text goes in
                // row 1 anchored to the top, so the two lines meet at the middle of the row.
                Grid.SetColumn(startTimeLabel, 1);
                startTimeLabel.SetBinding(Label.TextProperty, new Binding("FormattedStartTime"));
                periodGrid.Children.Add(startTimeLabel);

                var modeLabel = new Label
                {
                    Style = Resource<Style>("listSubtitleText"),
                    VerticalOptions = LayoutOptions.Start
                };
                AutomationProperties.SetIsInAccessibleTree(modeLabel, false);
                Grid.SetColumn(modeLabel, 1);
                Grid.SetRow(modeLabel, 1);
                modeLabel.SetBinding(Label.TextProperty,
                    new Binding("Mode", converter: Resource<IValueConverter>("ScheduleModeToStringConverter")));
                periodGrid.Children.Add(modeLabel);

                layout.Children.Add(periodGrid);

                // The frame covers the whole right column across both rows as the delete tap
                // target; binding IsVisible to AllowDelete hides both the tap target and the
                // time-until text when deletion is not allowed.
                var deleteFrame = new Frame
                {
                    Style = Resource<Style>("transparentFrame"),
                    WidthRequest = 80,
                    HeightRequest = 68,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(0)
                };
                // Unlike the period area, the name and help text here are fixed translated strings
                // rather than bindings.
                AutomationProperties.SetIsInAccessibleTree(deleteFrame, true);
                deleteFrame.SetValue(AutomationProperties.NameProperty, Translate("DeletePeriodButton"));
                deleteFrame.SetValue(AutomationProperties.HelpTextProperty, Translate("DoubleTapToActivate"));
                deleteFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowDelete"));
                Grid.SetColumn(deleteFrame, 1);
                Grid.SetRowSpan(deleteFrame, 2);

                var deletePeriodTap = new TapGestureRecognizer();
                // Runs the page's DeletePeriodCommand with the period item as its parameter.
                deletePeriodTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeletePeriodCommand", source: page));
                deletePeriodTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteFrame.GestureRecognizers.Add(deletePeriodTap);

                var deleteContent = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Start
                };

                var deleteIcon = new CachedImage
                {
                    InputTransparent = true,
                    Source = "ic_small_timeblock_delete",
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 15, 20, 3)
                };
                Grid.SetColumn(deleteIcon, 2);
                deleteIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowDelete"));
                deleteContent.Children.Add(deleteIcon);

                var timeUntilLabel = new Label
                {
                    InputTransparent = true,
                    Style = Resource<Style>("listSubtitleText"),
                    TextColor = Color.FromRgb(114, 36, 108),
                    Padding = new Thickness(0, 0, 20, 0),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End
                };
                AutomationProperties.SetIsInAccessibleTree(timeUntilLabel, false);
                Grid.SetColumn(timeUntilLabel, 2);
                Grid.SetRow(timeUntilLabel, 1);
                timeUntilLabel.SetBinding(Label.TextProperty, new Binding("FormattedTimeUntilNextPeriod"));
                deleteContent.Children.Add(timeUntilLabel);

                deleteFrame.Content = deleteContent;
                layout.Children.Add(deleteFrame);

                // The whole two-column grid becomes the cell's content.
                cell.View = layout;
                return cell;
            }

            /// <summary>
            /// Page resources win over application resources. The `as` cast returns null when the
            /// stored value is not a T, and a key found on the page with the wrong type returns
            /// null without falling back to the application resources.
            /// </summary>
            T Resource<T>(string key) where T : class
            {
                if (page.Resources != null && page.Resources.TryGetValue(key, out object value))
                    return value as T;
                return Application.Current.Resources[key] as T;
            }

            static object Translate(string text)
            {
                // The markup extension is called directly with no service provider, outside XAML,
                // and the result is used both as a property value and as a converter parameter.
                return new TranslateScreenReaderExtension { Text = text }.ProvideValue(null);
            }
        }
    }
}
