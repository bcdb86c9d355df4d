// Stand-in for Syncfusion.SfProgressBar.XForms (Syncfusion.XForms.ProgressBar): the circular and linear progress
// bars as bindable views; nothing is drawn, so an animated change of progress lands at once.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>
    /// What both progress bars share: the progress (0-100), its colours, segments and the indeterminate state.
    /// </summary>
    public abstract class ProgressBarBase : View
    {
        #region Bindable properties

        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBarBase), 0d);
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBarBase), Color.Default);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(ProgressBarBase), Color.Default);
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(ProgressBarBase), false);
        public static readonly BindableProperty SegmentCountProperty = BindableProperty.Create(nameof(SegmentCount), typeof(int), typeof(ProgressBarBase), 1);
        public static readonly BindableProperty GapWidthProperty = BindableProperty.Create(nameof(GapWidth), typeof(double), typeof(ProgressBarBase), 0d);
        public static readonly BindableProperty IndeterminateAnimationDurationProperty = BindableProperty.Create(nameof(IndeterminateAnimationDuration), typeof(double), typeof(ProgressBarBase), 0d);

        #endregion

        #region Properties

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        public Color TrackColor
        {
            get => (Color)GetValue(TrackColorProperty);
            set => SetValue(TrackColorProperty, value);
        }

        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }

        public int SegmentCount
        {
            get => (int)GetValue(SegmentCountProperty);
            set => SetValue(SegmentCountProperty, value);
        }

        public double GapWidth
        {
            get => (double)GetValue(GapWidthProperty);
            set => SetValue(GapWidthProperty, value);
        }

        public double IndeterminateAnimationDuration
        {
            get => (double)GetValue(IndeterminateAnimationDurationProperty);
            set => SetValue(IndeterminateAnimationDurationProperty, value);
        }

        #endregion

        /// <summary>
        /// Moves the progress to the value; the animation over the duration has nothing to draw, so it ends at once.
        /// </summary>
        public void SetProgress(double progress, double animationDuration, Easing easing)
        {
            // The duration and easing are ignored, so Progress takes the value at once, while
            // Syncfusion's progress bar animates towards it over the given duration.
            Progress = progress;
        }
    }

    /// <summary>
    /// A ring-shaped progress bar.
    /// </summary>
    public class SfCircularProgressBar : ProgressBarBase
    {
        #region Bindable properties

        public static readonly BindableProperty TrackInnerRadiusProperty = BindableProperty.Create(nameof(TrackInnerRadius), typeof(double), typeof(SfCircularProgressBar), 0.7);
        public static readonly BindableProperty TrackOuterRadiusProperty = BindableProperty.Create(nameof(TrackOuterRadius), typeof(double), typeof(SfCircularProgressBar), 1d);
        public static readonly BindableProperty IndicatorInnerRadiusProperty = BindableProperty.Create(nameof(IndicatorInnerRadius), typeof(double), typeof(SfCircularProgressBar), 0.7);
        public static readonly BindableProperty IndicatorOuterRadiusProperty = BindableProperty.Create(nameof(IndicatorOuterRadius), typeof(double), typeof(SfCircularProgressBar), 1d);
        public static readonly BindableProperty ShowProgressValueProperty = BindableProperty.Create(nameof(ShowProgressValue), typeof(bool), typeof(SfCircularProgressBar), true);

        #endregion

        #region Properties

        public double TrackInnerRadius
        {
            get => (double)GetValue(TrackInnerRadiusProperty);
            set => SetValue(TrackInnerRadiusProperty, value);
        }

        public double TrackOuterRadius
        {
            get => (double)GetValue(TrackOuterRadiusProperty);
            set => SetValue(TrackOuterRadiusProperty, value);
        }

        public double IndicatorInnerRadius
        {
            get => (double)GetValue(IndicatorInnerRadiusProperty);
            set => SetValue(IndicatorInnerRadiusProperty, value);
        }

        public double IndicatorOuterRadius
        {
            get => (double)GetValue(IndicatorOuterRadiusProperty);
            set => SetValue(IndicatorOuterRadiusProperty, value);
        }

        public bool ShowProgressValue
        {
            get => (bool)GetValue(ShowProgressValueProperty);
            set => SetValue(ShowProgressValueProperty, value);
        }

        #endregion
    }

    /// <summary>
    /// A bar-shaped progress bar.
    /// </summary>
    public class SfLinearProgressBar : ProgressBarBase
    {
        #region Bindable properties

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfLinearProgressBar), 0d);
        public static readonly BindableProperty TrackHeightProperty = BindableProperty.Create(nameof(TrackHeight), typeof(double), typeof(SfLinearProgressBar), 5d);

        #endregion

        #region Properties

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double TrackHeight
        {
            get => (double)GetValue(TrackHeightProperty);
            set => SetValue(TrackHeightProperty, value);
        }

        #endregion
    }
}
