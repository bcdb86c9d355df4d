/*
 * Builds in code the list cell for one site and looks up the styles and converters it needs by
 * key. CreateSiteCell makes an outer grid with a wide site area and a 60-unit settings column. The
 * site area is bound to the item's Name, NumberOfZones, ConnectionState, PrimaryUserEmail and
 * IsPrimaryEmailDisplayed. Tapping the settings column runs the page view model's
 * OpenSiteSettingsCommand with the site item. Every resource lookup goes through
 * FindSiteCellResource, which checks the page's resources first and then the application's.
 */
using TimeZoneConverter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using XamarinEssentials = Xamarin.Essentials;
using QuaraRia.Common.Converters;
using QuaraRia.Common.Utils;

namespace QuaraRia.Views
{
    public partial class SitesPageNew : ContentPage
    {
        private ViewCell CreateSiteCell()
        {
            var cell = new ViewCell();

            var cellGrid = new Grid
            {
                ColumnSpacing = 0,
                BackgroundColor = Color.White
            };
            // The star column holds the site area and the fixed 60-unit column holds the settings
            // button. Both children span the two auto rows, so the row height follows the taller
            // of the two.
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Site row: connection state, name, zones and primary e-mail
            var siteGrid = new Grid
            {
                Padding = new Thickness(0, 17, 0, 17),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Spanning both outer rows lets the site area and the settings frame share the same
            // height.
            Grid.SetRowSpan(siteGrid, 2);
            // The site grid is exposed as one accessible element, and its child labels are taken
            // out of the tree further down. A screen reader therefore reads the combined name once
            // instead of each label.
            AutomationProperties.SetIsInAccessibleTree(siteGrid, true);
            IMarkupExtension selectHelpText = new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" };
            // ProvideValue is called directly with no service provider, because the extension is
            // used here from code and not from XAML.
            siteGrid.SetValue(AutomationProperties.HelpTextProperty, selectHelpText.ProvideValue(null));

            // Joins the site name and the converted zone text with one space, for example "{0}
            // {1}" with Name and the converter's output.
            var accessibleName = new MultiBinding { StringFormat = "{0} {1}" };
            accessibleName.Bindings.Add(new Binding("Name"));
            accessibleName.Bindings.Add(new Binding("NumberOfZones", converter: FindSiteCellResource<IValueConverter>("NumberOfZonesToStringConverter")));
            siteGrid.SetBinding(AutomationProperties.NameProperty, accessibleName);

            siteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            siteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The first inner column is a 60-unit slot for the connection icon, and the second
            // column takes the remaining width for the text.
            siteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            siteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var connectionImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            // The converter picks the icon from ConnectionState. Spanning both inner rows keeps
            // the icon vertically centred beside the text.
            connectionImage.SetBinding(CachedImage.SourceProperty, new Binding("ConnectionState", converter: FindSiteCellResource<IValueConverter>("SiteConnectionStateImageConverter")));
            Grid.SetRowSpan(connectionImage, 2);
            siteGrid.Children.Add(connectionImage);

            var detailsStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5
            };
            Grid.SetColumn(detailsStack, 1);
            Grid.SetRow(detailsStack, 0);
            // The details stack sits in the text column and spans both rows, so its three lines
            // stack inside one centred block.
            Grid.SetRowSpan(detailsStack, 2);

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(nameLabel, false);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            // If the key is found nowhere, FindSiteCellResource returns null and the label keeps
            // its default look.
            nameLabel.Style = FindSiteCellResource<Style>("listTitleText");
            nameLabel.Margin = new Thickness(0, 0, 0, 0);
            detailsStack.Children.Add(nameLabel);

            var zonesStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0)
            };

            var zoneIcon = new CachedImage
            {
                Source = ImageSource.FromFile("ic_small_zone"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            zonesStack.Children.Add(zoneIcon);

            var zonesLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(zonesLabel, false);
            // Uses the same converter as the accessible name, so the visible zone text and the
            // spoken zone text match.
            zonesLabel.SetBinding(Label.TextProperty, new Binding("NumberOfZones", converter: FindSiteCellResource<IValueConverter>("NumberOfZonesToStringConverter")));
            zonesLabel.VerticalOptions = LayoutOptions.Center;
            zonesLabel.Style = FindSiteCellResource<Style>("listSubtitleText");
            zonesStack.Children.Add(zonesLabel);
            detailsStack.Children.Add(zonesStack);

            var emailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(emailLabel, false);
            emailLabel.SetBinding(Label.TextProperty, new Binding("PrimaryUserEmail"));
            emailLabel.VerticalOptions = LayoutOptions.Center;
            emailLabel.Style = FindSiteCellResource<Style>("listSubtitleText");
            // The email line is shown only while the item's IsPrimaryEmailDisplayed is true.
            emailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPrimaryEmailDisplayed"));
            detailsStack.Children.Add(emailLabel);

            siteGrid.Children.Add(detailsStack);
            cellGrid.Children.Add(siteGrid);

            // Settings button
            var settingsFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 0
            };
            Grid.SetColumn(settingsFrame, 1);
            // Spanning both rows makes the whole 60-unit column the tap target, not just the dots
            // icon.
            Grid.SetRowSpan(settingsFrame, 2);
            AutomationProperties.SetIsInAccessibleTree(settingsFrame, true);
            IMarkupExtension settingsHelpText = new TranslateScreenReaderExtension { Text = "DoubleTapToOpenSiteSettings" };
            settingsFrame.SetValue(AutomationProperties.HelpTextProperty, settingsHelpText.ProvideValue(null));
            // The frame is announced by the site name plus its own help text, which keeps it
            // distinct from the site area's help text.
            settingsFrame.SetBinding(AutomationProperties.NameProperty, new Binding("Name"));
            settingsFrame.Style = FindSiteCellResource<Style>("transparentFrame");
            settingsFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            settingsFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            settingsFrame.Padding = new Thickness(0);

            var settingsTap = new TapGestureRecognizer();
            // The cell's BindingContext is the site item, so the command comes from the element
            // named "Page", whose BindingContext holds OpenSiteSettingsCommand. FindByName runs
            // when the cell is created, so that element must already be resolvable at that point.
            settingsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenSiteSettingsCommand", source: FindByName("Page")));
            // The "." path passes the whole site item to the command.
            settingsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            settingsFrame.GestureRecognizers.Add(settingsTap);

            var settingsImage = new CachedImage
            {
                Source = ImageSource.FromFile("ic_small_dots"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            settingsFrame.Content = settingsImage;
            cellGrid.Children.Add(settingsFrame);

            cell.View = cellGrid;
            return cell;
        }

        /// <summary>
        /// Looks in the page's Resources first and then in Application.Current's resources, so a
        /// page key overrides an application key of the same name. The "as" cast returns null when
        /// the value is not a T. A key found on the page with the wrong type returns null without
        /// checking the application.
        /// </summary>
        private T FindSiteCellResource<T>(string key) where T : class
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as T;
            // The "?." guards the case where Application.Current is null, so the lookup falls
            // through to return null.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as T;
            return null;
        }
    }
}
