/*
 * Code-behind for a page that shows a list of sites and a zone overview, each inside its own
 * pull-to-refresh control. The constructor sets item templates for both lists, warms the
 * FFImageLoading cache with compiled image resources, hides the navigation bar, and builds two
 * circular progress bars in rounded borders that act as pulling and refreshing views. Pulling
 * handlers turn a bar into a ring that fills with the pull, and Refreshing handlers make it spin
 * while the bound SitesPageNewViewModel reloads sites or zones from the server. Back navigation
 * and PopToRoot go through that view model when it is the binding context.
 */
using QuaraRia.ViewModels;
using MobileControls.Common.Utils;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.Border;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesPageNew : ContentPage
    {
        /// <summary>
        /// Pull indicator for the sites list. It is built once in the constructor and reused on
        /// every pull, so settings made by one handler stay in place until another handler changes
        /// them.
        /// </summary>
        private SfCircularProgressBar progressbar;
        private SfBorder border;

        /// <summary>
        /// Pull indicator for the zone overview, kept apart from the sites indicator so the two
        /// refreshes never share state.
        /// </summary>
        private SfCircularProgressBar progressbarOverview;
        private SfBorder borderOverview;
        public SitesPageNew()
        {
            InitializeComponent();
            // InitializeComponent has to run first because it creates lstZones and the other named
            // controls. The zone cell template receives this page through parentValues.
            lstZones.ItemTemplate = new DataTemplate(new ZoneCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate);

            // Preloading is best effort: an exception thrown by these calls is logged and
            // construction goes on.
            try
            {
                // The null-conditional calls mean that when ImageService.Instance is null every
                // preload is skipped without an error.
                var tempCircle = FFImageLoading.ImageService.Instance?.LoadCompiledResource("temp_circle");
                // The tint is added before Preload, so the tinted version of this image is the one
                // that gets preloaded.
                tempCircle?.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#FFFDFDFD" });
                tempCircle?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_schedule_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_eco_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_comfort_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_away_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_away_solid")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_schedule_solid")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_comfort_solid")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_eco_solid")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_away_solid")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_away")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_eco")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_comfort")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_off")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_away")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_normal")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_override")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_hub_status_ok")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_hub_status_issue")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_hub_status_off")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_back_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_add_dots_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_temp_white")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_time")?.Preload();
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("ic_small_dots")?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error preloading images", typeof(BaseViewModel).ToString());
            }

            // With the navigation bar hidden, back handling depends on OnBackButtonPressed and the
            // view model.
            NavigationPage.SetHasNavigationBar(this, false);
            lstSites.ItemTemplate = new DataTemplate(CreateSiteCell);

            // Ten segments with a 0.5 gap. Radii are fractions of the control size, the value text
            // is hidden, and one indeterminate cycle lasts 750.
            progressbar = new SfCircularProgressBar()
            {
                SegmentCount = 10,
                IndicatorInnerRadius = 0.5,
                IndicatorOuterRadius = 0.7,
                ShowProgressValue = false,
                GapWidth = 0.5,
                WidthRequest = 70,
                HeightRequest = 55,
                IndeterminateAnimationDuration = 750,
            };

            // The CornerRadius of 35 is half of the bar's 70 width request.
            border = new SfBorder()
            {
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                CornerRadius = 35,
                Content = progressbar,
                BorderWidth = 0.2
            };

            // Each call wraps the same border instance in a new ViewCell, so pulling and
            // refreshing display one shared view.
            DataTemplate refreshing = new DataTemplate(() =>
            {
                ViewCell viewCell = new ViewCell()
                {
                    View = border
                };
                return viewCell;
            });

            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            // Pulling and refreshing use the same template, so the indicator stays the same view
            // from drag to reload.
            pullToRefresh.PullingViewTemplate = refreshing;
            pullToRefresh.RefreshingViewTemplate = refreshing;

            progressbarOverview = new SfCircularProgressBar()
            {
                SegmentCount = 10,
                IndicatorInnerRadius = 0.5,
                IndicatorOuterRadius = 0.7,
                ShowProgressValue = false,
                GapWidth = 0.5,
                WidthRequest = 70,
                HeightRequest = 55,
                IndeterminateAnimationDuration = 750,
            };

            borderOverview = new SfBorder()
            {
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                CornerRadius = 35,
                Content = progressbarOverview,
                BorderWidth = 0.2
            };

            DataTemplate refreshingOverview = new DataTemplate(() =>
            {
                ViewCell viewCell = new ViewCell()
                {
                    View = borderOverview
                };
                return viewCell;
            });

            pullToRefreshOverview.Refreshing += PullToRefreshOverview_Refreshing;
            pullToRefreshOverview.Pulling += PullToRefreshOverview_Pulling;
            pullToRefreshOverview.PullingViewTemplate = refreshingOverview;
            pullToRefreshOverview.RefreshingViewTemplate = refreshingOverview;
        }

        /// <summary>
        /// Returns to the sites list through the view model. Nothing happens if BindingContext is
        /// some other type.
        /// </summary>
        public void PopToRoot()
        {
            if (BindingContext is SitesPageNewViewModel viewModel)
            {
                viewModel.ExecuteBackToSitesList();
            }
        }

        /// <summary>
        /// Returning true stops the platform's default back action, so navigation is left to
        /// ExecuteBackCommand. If BindingContext is not the view model, a back press does nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is SitesPageNewViewModel viewModel)
            {
                viewModel.ExecuteBackCommand();
            }
            return true;
        }

        /// <summary>
        /// This is an async void event handler, so the try block is the only place where a failed
        /// reload is caught and logged.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                if (BindingContext is SitesPageNewViewModel vm)
                {
                    // Progress is reset to 0 and the bar is switched to indeterminate, so it spins
                    // instead of showing the last pull amount while the server call is awaited.
                    pullToRefresh.IsRefreshing = true;
                    progressbar.Progress = 0;
                    progressbar.IsIndeterminate = true;
                    await vm.GetSitesFromServerAndUpdateDisplay();
                    // After the reload, the track radii change from the 0.8/0.1 set while pulling
                    // to 0.1/0.9.
                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;
                    pullToRefresh.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                // On failure the refreshing state is cleared so the indicator does not stay up.
                // The bar stays indeterminate until the next Pulling event resets it.
                pullToRefresh.IsRefreshing = false;
                Logger.LogException(ex, "PullToRefresh_Refreshing", typeof(SitesPageNew).ToString());
            }
        }

        /// <summary>
        /// Runs repeatedly while the user drags. Each call switches the bar to determinate and
        /// restyles it, then shows how far the pull has gone.
        /// </summary>
        private void PullToRefresh_Pulling(object sender, Syncfusion.SfPullToRefresh.XForms.PullingEventArgs e)
        {
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            progressbar.IsIndeterminate = false;
            progressbar.ProgressColor = Color.FromHex("#b62a54");
            progressbar.TrackColor = Color.White;
            // Math.Abs keeps the fill non-negative whatever the pull direction. For example, a
            // Progress of -0.4 becomes 0.4.
            double progress = Math.Abs(e.Progress);
            progressbar.Progress = progress;
            // Progress is first set directly, then SetProgress is called with the same value, a
            // duration argument of 1 and CubicInOut easing.
            progressbar.SetProgress(progress, 1, Easing.CubicInOut);
        }

        /// <summary>
        /// Zone overview version of the sites refresh. It reloads through
        /// GetZonesFromServerAndUpdateDisplay and drives progressbarOverview.
        /// </summary>
        private async void PullToRefreshOverview_Refreshing(object sender, EventArgs e)
        {
            try
            {
                if (BindingContext is SitesPageNewViewModel vm)
                {
                    pullToRefreshOverview.IsRefreshing = true;
                    progressbarOverview.Progress = 0;
                    progressbarOverview.IsIndeterminate = true;
                    await vm.GetZonesFromServerAndUpdateDisplay();
                    progressbarOverview.TrackInnerRadius = 0.1;
                    progressbarOverview.TrackOuterRadius = 0.9;
                    pullToRefreshOverview.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                pullToRefreshOverview.IsRefreshing = false;
                Logger.LogException(ex, "PullToRefresh_Refreshing", typeof(SitesPageNew).ToString());
            }
        }

        /// <summary>
        /// Mirrors the sites pulling handler for progressbarOverview, using the same radii, colors
        /// and absolute pull value.
        /// </summary>
        private void PullToRefreshOverview_Pulling(object sender, Syncfusion.SfPullToRefresh.XForms.PullingEventArgs e)
        {
            progressbarOverview.TrackInnerRadius = 0.8;
            progressbarOverview.TrackOuterRadius = 0.1;
            progressbarOverview.IsIndeterminate = false;
            progressbarOverview.ProgressColor = Color.FromHex("#b62a54");
            progressbarOverview.TrackColor = Color.White;
            double progress = Math.Abs(e.Progress);
            progressbarOverview.Progress = progress;
            progressbarOverview.SetProgress(progress, 1, Easing.CubicInOut);
        }
    }
}
