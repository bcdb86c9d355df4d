/*
 * Hosts a notifications list under a Syncfusion pull-to-refresh control and uses one circular
 * progress bar as its pull and refresh indicator. The constructor builds a single bordered
 * progress bar and shares it between the pulling and refreshing templates, so both states show the
 * same instance. While the user pulls, the bar follows the drag. Once refreshing starts, the
 * handler makes the bar indeterminate, cycles its color and asks the view model to reload
 * notifications. The color loop is cancelled after the reload task completes, and then refreshing
 * is switched off.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuaraRia.ViewModels;

using MobileControls.Common.Utils;

using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.Border;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using SfPullToRefresh = Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh;
using Syncfusion.SfPullToRefresh.XForms;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused by every template call, so the handlers below
        /// always change the view that is on screen.
        /// </summary>
        private SfBorder border;
        private SfCircularProgressBar progressbar;

        public NotificationsPage()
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

            // The factory returns a new ViewCell on each call, but each one wraps the same border
            // field, so settings made while pulling carry over into the refreshing view.
            var template = new DataTemplate(() =>
            {
                var viewCell = new ViewCell();
                viewCell.View = border;
                return viewCell;
            });

            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;

            pullToRefresh.PullingViewTemplate = template;
            pullToRefresh.RefreshingViewTemplate = template;
            lstNotifications.ItemTemplate = new DataTemplate(new NotificationCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate);




        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                var ctx = BindingContext;
                // If the binding context is not a NotificationsPageViewModel, nothing happens and
                // the indicator is left as the pulling handler set it.
                var vm = ctx as NotificationsPageViewModel;
                if (vm != null)
                {
                    pullToRefresh.IsRefreshing = true;
                    this.progressbar.Progress = 0;
                    this.progressbar.IsIndeterminate = true;

                    CancellationTokenSource cts = new CancellationTokenSource();
                    try
                    {
                        Task animateTask = AnimateRefresh(cts.Token);
                        Task refreshTask = vm.GetNotificationsFromServerAndUpdateDisplay();

                        // The animation task only ends after cancellation, so WhenAny in practice
                        // completes when the refresh task does. Awaiting the completed task
                        // rethrows its exception, which the outer catch logs.
                        Task completedTask = await Task.WhenAny(animateTask, refreshTask);

                        await completedTask;
                    }
                    finally
                    {
                        try
                        {
                            // Cancelling lets the color loop exit at its next check, which can
                            // come up to four 750 ms delays later.
                            cts?.Cancel();
                        }
                        catch (Exception ex1)
                        {
                            Logger.LogEvent($"Could not cancel token source. {ex1.Message}", "PullToRefresh_Refreshing", "NotificationsPage");
                        }

                    }

                    // These are the track radii for the refreshing and resting state. The pulling
                    // handler sets them to other values.
                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;
                    pullToRefresh.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "PullToRefresh_Refreshing", typeof(NotificationsPage).ToString());
            }
        }

        private async Task AnimateRefresh(CancellationToken ct)
        {
            try
            {
                // The token is checked only at the top of each cycle and is not passed to
                // Task.Delay, so a cycle that has started always runs all four color steps.
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#db5303");
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#ce4645");
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#bc314e");
                        await Task.Delay(750);
                        progressbar.ProgressColor = Color.FromHex("#b62a54");
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Something went wrong animating refresh. {ex.Message}", "AnimateRefresh", "NotificationsPage");
            }
        }

        private void PullToRefresh_Pulling(object sender, Syncfusion.SfPullToRefresh.XForms.PullingEventArgs e)
        {
            // Pulling makes the bar determinate with a fixed color, which undoes the indeterminate
            // mode left by an earlier refresh.
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            progressbar.IsIndeterminate = false;
            progressbar.ProgressColor = Color.FromHex("#b62a54");
            progressbar.TrackColor = Color.White;

            // Math.Abs keeps the shown progress non-negative whatever sign the pull reports; for
            // example, -40 becomes 40.
            var progressValue = Math.Abs(e.Progress);

            progressbar.Progress = progressValue;
            // The value is set directly and then animated to that same value with a duration of 1,
            // so the bar follows the drag with no visible lag.
            progressbar.SetProgress(progressValue, 1, Easing.CubicInOut);
        }

    }
}
