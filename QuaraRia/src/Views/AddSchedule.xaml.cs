/*
 * Builds the create-schedule page in code rather than XAML and binds its fields, validation
 * colours and taps to view-model properties and commands. Styles resolve through page resources,
 * then application resources. On iOS, the copy-from label and entry are handed to the view model
 * whenever the binding context changes.
 */
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using MobileControls.Controls;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuaraRia.Common.Converters;
using QuaraRia.Common.Effects;
using QuaraRia.Common.Utils;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSchedule : ContentPage
    {
        private StackLayout mainLayout;
        private Grid grdHeader;
        private Label copyPlanFrom;
        private Entry copySchedule;

        public AddSchedule()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // InitializeComponent has already created both controls, so the references
                // assigned here are never null.
                BindingContextChanged += (sender, args) =>
                {
                    if (BindingContext is QuaraRia.ViewModels.AddScheduleViewModel viewModel)
                    {
                        viewModel.copyPlanFrom = copyPlanFrom;
                        viewModel.copySchedule = copySchedule;
                    }
                };
            }
        }

        private void InitializeComponent()
        {
            var errorToColorConverter = new ErrorToColorConverter
            {
                ValidColor = Color.FromRgb(170, 170, 170),
                InvalidColor = Color.FromRgb(224, 54, 118)
            };
            Resources = new ResourceDictionary
            {
                { "FirstErrorToPlaceholderColorConverter", errorToColorConverter },
                { "SiteAccessibilityConverter", new SiteAccessibilityConverter() }
            };
            SetBinding(IsVisibleProperty, "PageIsActive");

            mainLayout = new StackLayout
            {
                StyleId = "mainLayout",
                Style = GetStyle("mainLayout")
            };
            mainLayout.Effects.Add(new SafeAreaPaddingEffect());

            var roundedCornerView = new RoundedCornerView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            roundedCornerView.SetValue(StackLayout.SpacingProperty, 0d);

            var pageLayout = new StackLayout
            {
                Style = GetStyle("fullHeightNoSpacing")
            };
            pageLayout.Effects.Add(new SafeAreaPaddingBottomEffect());

            // Header with title and close button
            grdHeader = new Grid
            {
                StyleId = "grdHeader",
                Padding = new Thickness(14, 0, 14, 0),
                RowDefinitions = { new RowDefinition { Height = 60 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 24 }
                }
            };

            var titleLabel = new Label
            {
                Text = Translate("CreateNewSchedule"),
                Style = GetStyle("darkColorPageTitle")
            };
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            Grid.SetColumn(titleLabel, 1);
            grdHeader.Children.Add(titleLabel);

            var closeFrame = new Frame
            {
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new CachedImage
                {
                    Source = LoadImage("ic_close"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            AutomationProperties.SetIsInAccessibleTree(closeFrame, true);
            closeFrame.SetValue(AutomationProperties.NameProperty, TranslateForScreenReader("BackButton"));
            AutomationProperties.SetHelpText(closeFrame, Translate("DoubleTapToActivate"));
            Grid.SetColumn(closeFrame, 2);
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            closeFrame.GestureRecognizers.Add(closeTap);
            grdHeader.Children.Add(closeFrame);

            pageLayout.Children.Add(grdHeader);

            // Intro text
            var subtextLabel = new Label
            {
                Text = Translate("AddScheduleSubtext"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(subtextLabel, true);

            var subtextLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(22, 0, 22, 0),
                Children = { subtextLabel }
            };

            // Schedule name
            var nameLabel = new Label
            {
                Text = Translate("ScheduleName"),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldLightColorLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(nameLabel, true);

            var nameEntry = new Entry
            {
                Placeholder = Translate("EnterAScheduleName"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = GetStyle("roundedEntry"),
                MaxLength = 20
            };
            AutomationProperties.SetIsInAccessibleTree(nameEntry, true);
            nameEntry.SetBinding(Entry.TextProperty, "AddScheduleRequest.ScheduleName");
            nameEntry.SetBinding(Entry.PlaceholderColorProperty, new Binding("AddScheduleRequest.Errors[ScheduleName]", converter: errorToColorConverter));

            var nameInputLayout = new SfTextInputLayout
            {
                Style = GetStyle("sfRoundedEntry"),
                Margin = new Thickness(0, 0, 0, 10),
                InputView = nameEntry
            };
            nameInputLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "AddScheduleRequest.Errors[ScheduleName]");
            nameInputLayout.SetBinding(SfTextInputLayout.ErrorColorProperty, new Binding("AddScheduleRequest.Errors[ScheduleName]", converter: errorToColorConverter));

            // Schedule description
            var descriptionLabel = new Label
            {
                Text = Translate("ScheduleDescription"),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldLightColorLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(descriptionLabel, true);

            var descriptionEntry = new Entry
            {
                Placeholder = Translate("AdditionalDescription"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = GetStyle("roundedEntry"),
                MaxLength = 50
            };
            AutomationProperties.SetIsInAccessibleTree(descriptionEntry, true);
            descriptionEntry.SetBinding(Entry.TextProperty, "AddScheduleRequest.ScheduleDescription");
            descriptionEntry.SetBinding(Entry.PlaceholderColorProperty, new Binding("AddScheduleRequest.Errors[ScheduleDescription]", converter: errorToColorConverter));

            var descriptionInputLayout = new SfTextInputLayout
            {
                Style = GetStyle("sfRoundedEntry"),
                Margin = new Thickness(0, 0, 0, 10),
                InputView = descriptionEntry
            };
            descriptionInputLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "AddScheduleRequest.Errors[ScheduleDescription]");
            descriptionInputLayout.SetBinding(SfTextInputLayout.ErrorColorProperty, new Binding("AddScheduleRequest.Errors[ScheduleDescription]", converter: errorToColorConverter));

            // Copy from an existing schedule
            copyPlanFrom = new Label
            {
                StyleId = "copyPlanFrom",
                Text = Translate("CopyPlanFrom"),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldLightColorLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(copyPlanFrom, true);

            copySchedule = new Entry
            {
                StyleId = "copySchedule",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = GetStyle("roundedEntry")
            };
            AutomationProperties.SetIsInAccessibleTree(copySchedule, false);
            copySchedule.SetBinding(Entry.TextProperty, "AddScheduleRequest.CopyScheduleFromName");

            var copyInputLayout = new SfTextInputLayout
            {
                Style = GetStyle("sfRoundedEntry"),
                InputTransparent = true,
                Margin = new Thickness(0, 0, 0, 10),
                TrailingView = new CachedImage
                {
                    Source = LoadImage("ic_small_arrow"),
                    InputTransparent = true,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                },
                LeadingView = new CachedImage
                {
                    Source = LoadImage("ic_small_arrow"),
                    IsVisible = false
                },
                InputView = copySchedule
            };

            var pickerFrame = new Frame
            {
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(pickerFrame, true);
            pickerFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToOpenSchedulePicker"));
            pickerFrame.SetBinding(AutomationProperties.NameProperty, new MultiBinding
            {
                StringFormat = "{0} {1}",
                Bindings =
                {
                    new Binding("Text", source: copyPlanFrom),
                    new Binding("Text", source: copySchedule)
                }
            });
            var pickerTap = new TapGestureRecognizer { CommandParameter = "Schedule" };
            pickerTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenPickerCommand");
            pickerFrame.GestureRecognizers.Add(pickerTap);

            var copyGrid = new Grid
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };
            copyGrid.Children.Add(copyInputLayout);
            copyGrid.Children.Add(pickerFrame);

            var formLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = new Thickness(0),
                Children = { nameLabel, nameInputLayout, descriptionLabel, descriptionInputLayout, copyPlanFrom, copyGrid }
            };

            var contentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(28, 0, 28, 0),
                Spacing = 40,
                Children = { subtextLayout, formLayout }
            };

            // Create button
            var createLabel = new Label
            {
                Text = Translate("CreateSchedule"),
                Style = GetStyle("boldPurpleBottomButtonLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(createLabel, false);

            var createButton = new StackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 10, 0, 0),
                Children = { createLabel }
            };
            AutomationProperties.SetIsInAccessibleTree(createButton, true);
            AutomationProperties.SetName(createButton, Translate("CreateSchedule"));
            createButton.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
            var nextTap = new TapGestureRecognizer();
            nextTap.SetBinding(TapGestureRecognizer.CommandProperty, "NextCommand");
            createButton.GestureRecognizers.Add(nextTap);

            var scrollLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 40, 0, 0),
                Spacing = 0,
                Children = { contentLayout, createButton }
            };

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = scrollLayout
            };

            pageLayout.Children.Add(new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = scrollView
            });

            roundedCornerView.Children.Add(pageLayout);
            mainLayout.Children.Add(roundedCornerView);
            Content = mainLayout;
        }

        private Style GetStyle(string key)
        {
            object value;
            // Page resources hold only the two converters, so style keys fall through to
            // application resources; a missing key there throws.
            if (!Resources.TryGetValue(key, out value))
            {
                value = Application.Current.Resources[key];
            }
            return (Style)value;
        }

        private static string Translate(string key)
        {
            // Marks up text outside XAML by calling ProvideValue directly with a null service
            // provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object TranslateForScreenReader(string key)
        {
            return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }

        private static ImageSource LoadImage(string name)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(name);
        }
    }
}
