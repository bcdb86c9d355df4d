/*
 * Shows a schedules page whose pull-to-refresh indicator is a single circular progress bar framed
 * in a rounded border. While the user pulls, the bar shows determinate progress taken from the
 * pull. When refresh starts, the bar turns indeterminate and a color-cycling loop runs alongside
 * the view model's server fetch. Once the fetch finishes, the handler cancels the loop's token and
 * resets the track radii and refreshing flag. All three handlers change the same progress bar
 * field, so each one sets the properties it depends on.
 */
namespace QuaraRia.Views
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using QuaraRia.ViewModels;
    using MobileControls.Common.Utils;
    using Syncfusion.SfPullToRefresh.XForms;
    using Syncfusion.XForms.Border;
    using Syncfusion.XForms.ProgressBar;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulesList : ContentPage
    {
        private SfBorder border;
        private SfCircularProgressBar progressbar;

        public SchedulesList()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            progressbar = new SfCircularProgressBar();
            border = new SfBorder();
            border.BorderColor = Color.LightGray;
            border.BackgroundColor = Color.White;
            border.CornerRadius = 35;
            border.Content = progressbar;
            border.BorderWidth = 0.2;

            progressbar.SegmentCount = 10;
            progressbar.IndicatorInnerRadius = 0.5;
            progressbar.IndicatorOuterRadius = 0.7;
            progressbar.ShowProgressValue = false;
            progressbar.GapWidth = 0.5;
            progressbar.WidthRequest = 70;
            progressbar.HeightRequest = 55;
            progressbar.IndeterminateAnimationDuration = 750;

            // The factory builds a new ViewCell each time, but every cell wraps the same border
            // instance, so the pulling and refreshing views show the one shared bar.
            var template = new DataTemplate(() => new ViewCell { View = border });

            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.PullingViewTemplate = template;
            pullToRefresh.RefreshingViewTemplate = template;
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // Without a SchedulesListViewModel as binding context, the handler does nothing
                // and leaves the refreshing state unchanged.
                if (BindingContext is SchedulesListViewModel vm)
                {
                    pullToRefresh.IsRefreshing = true;
                    progressbar.Progress = 0;
                    progressbar.IsIndeterminate = true;

                    var cts = new CancellationTokenSource();
                    try
                    {
                        // AnimateRefresh only returns after cancellation, so in practice WhenAny
                        // completes when the refresh task does.
                        Task animateTask = AnimateRefresh(cts.Token);
                        Task refreshTask = vm.GetSchedulesFromServerAndUpdateDisplay();
                        Task completedTask = await Task.WhenAny(animateTask, refreshTask);
                        // Awaiting the finished task rethrows any exception from the fetch, which
                        // the outer catch then logs.
                        await completedTask;
                    }
                    finally
                    {
                        try
                        {
                            // The loop checks the token only at its top, so the current cycle of
                            // up to four 750 ms delays runs to its end before the animation stops.
                            cts?.Cancel();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogEvent("Could not cancel token source. " + ex.Message, "PullToRefresh_Refreshing", "SchedulesList", "");
                        }
                    }

                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;
                    pullToRefresh.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "PullToRefresh_Refreshing", typeof(SchedulesList).ToString(), "");
            }
        }

        private async Task AnimateRefresh(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        // The delays take no token, so one cycle lasts 4 × 750 = 3000 ms and ends
                        // on the same color that the pulling handler sets.
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#db5303");
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#ce4645");
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#bc314e");
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#b62a54");
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Something went wrong animating refresh. " + ex.Message, "AnimateRefresh", "SchedulesList", "");
            }
        }

        private void PullToRefresh_Pulling(object sender, PullingEventArgs e)
        {
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            progressbar.IsIndeterminate = false;
            progressbar.ProgressColor = Color.FromHex("#b62a54");
            progressbar.TrackColor = Color.White;
            // The magnitude is used, so progress values of -0.4 and 0.4 both fill the bar to 0.4.
            double progress = Math.Abs(e.Progress);
            progressbar.Progress = progress;
            // Progress is set directly and then animated to the same value with duration 1 and
            // cubic easing.
            progressbar.SetProgress(progress, 1, Easing.CubicInOut);
        }
    }
}
