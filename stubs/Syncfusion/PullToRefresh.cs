// Stand-in for Syncfusion.SfPullToRefresh.XForms: SfPullToRefresh around a pullable view. The user's pull is Pull(),
// which a host (the screen) calls: it reports the pull's progress, then starts the refresh.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    /// <summary>
    /// How the pullable view moves while the refresh view comes in.
    /// </summary>
    public enum TransitionType
    {
        Push,
        SlideOnTop
    }

    /// <summary>
    /// How far the user has pulled, in percent of the pulling threshold.
    /// </summary>
    public class PullingEventArgs : EventArgs
    {
        public PullingEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }

    /// <summary>
    /// Lets the user pull its PullableContent down to refresh it: Pulling while the pull goes on, Refreshing when
    /// it is released past the threshold; the app sets IsRefreshing back to false when it has refreshed.
    /// </summary>
    [ContentProperty(nameof(PullableContent))]
    public class SfPullToRefresh : Layout<View>
    {
        #region Bindable properties

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);
        public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh),
            propertyChanged: (b, o, n) => ViewTree.Show((SfPullToRefresh)b, (View)n));
        public static readonly BindableProperty PullingViewTemplateProperty = BindableProperty.Create(nameof(PullingViewTemplate), typeof(DataTemplate), typeof(SfPullToRefresh));
        public static readonly BindableProperty RefreshingViewTemplateProperty = BindableProperty.Create(nameof(RefreshingViewTemplate), typeof(DataTemplate), typeof(SfPullToRefresh));
        public static readonly BindableProperty ProgressBackgroundColorProperty = BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);
        public static readonly BindableProperty ProgressStrokeWidthProperty = BindableProperty.Create(nameof(ProgressStrokeWidth), typeof(double), typeof(SfPullToRefresh), 3d);
        public static readonly BindableProperty RefreshContentHeightProperty = BindableProperty.Create(nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty RefreshContentWidthProperty = BindableProperty.Create(nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty RefreshContentThresholdProperty = BindableProperty.Create(nameof(RefreshContentThreshold), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty PullingThresholdProperty = BindableProperty.Create(nameof(PullingThreshold), typeof(double), typeof(SfPullToRefresh), 200d);
        public static readonly BindableProperty TransitionModeProperty = BindableProperty.Create(nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.SlideOnTop);

        #endregion

        public event EventHandler<PullingEventArgs> Pulling;

        public event EventHandler Refreshing;

        #region Properties

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public View PullableContent
        {
            get => (View)GetValue(PullableContentProperty);
            set => SetValue(PullableContentProperty, value);
        }

        public DataTemplate PullingViewTemplate
        {
            get => (DataTemplate)GetValue(PullingViewTemplateProperty);
            set => SetValue(PullingViewTemplateProperty, value);
        }

        public DataTemplate RefreshingViewTemplate
        {
            get => (DataTemplate)GetValue(RefreshingViewTemplateProperty);
            set => SetValue(RefreshingViewTemplateProperty, value);
        }

        public Color ProgressBackgroundColor
        {
            get => (Color)GetValue(ProgressBackgroundColorProperty);
            set => SetValue(ProgressBackgroundColorProperty, value);
        }

        public double ProgressStrokeWidth
        {
            get => (double)GetValue(ProgressStrokeWidthProperty);
            set => SetValue(ProgressStrokeWidthProperty, value);
        }

        public double RefreshContentHeight
        {
            get => (double)GetValue(RefreshContentHeightProperty);
            set => SetValue(RefreshContentHeightProperty, value);
        }

        public double RefreshContentWidth
        {
            get => (double)GetValue(RefreshContentWidthProperty);
            set => SetValue(RefreshContentWidthProperty, value);
        }

        public double RefreshContentThreshold
        {
            get => (double)GetValue(RefreshContentThresholdProperty);
            set => SetValue(RefreshContentThresholdProperty, value);
        }

        public double PullingThreshold
        {
            get => (double)GetValue(PullingThresholdProperty);
            set => SetValue(PullingThresholdProperty, value);
        }

        public TransitionType TransitionMode
        {
            get => (TransitionType)GetValue(TransitionModeProperty);
            set => SetValue(TransitionModeProperty, value);
        }

        #endregion

        /// <summary>
        /// The user's pull down to the threshold and release: Pulling at each quarter of the way, then (unless a
        /// refresh is already running) IsRefreshing and Refreshing.
        /// </summary>
        public void Pull()
        {
            for (var progress = 25; progress <= 100; progress += 25)
            {
                Pulling?.Invoke(this, new PullingEventArgs(progress));
            }
            if (!IsRefreshing)
            {
                IsRefreshing = true;
                Refreshing?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
