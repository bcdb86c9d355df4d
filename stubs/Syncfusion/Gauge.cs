// Stand-in for Syncfusion.SfGauge.XForms: the linear gauge's pointers the app builds for its schedule bars.
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    /// <summary>
    /// Which corners of a bar pointer are rounded.
    /// </summary>
    public enum CornerRadiusType
    {
        Start,
        BothEnds,
        BothCurve
    }

    /// <summary>
    /// A pointer on a linear gauge's scale: where it points and in which colour.
    /// </summary>
    public abstract class LinearPointer : BindableObject
    {
        #region Bindable properties

        /// <summary>
        /// Only stored in this stub: no gauge draws these pointers, unlike Syncfusion's linear
        /// gauge.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(LinearPointer), 0d);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(LinearPointer), Color.Default);

        #endregion

        #region Properties

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        #endregion
    }

    /// <summary>
    /// A bar from the scale's start to the pointer's value.
    /// </summary>
    public class BarPointer : LinearPointer
    {
        #region Bindable properties

        public static readonly BindableProperty CornerRadiusTypeProperty = BindableProperty.Create(nameof(CornerRadiusType), typeof(CornerRadiusType), typeof(BarPointer), CornerRadiusType.BothCurve);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(BarPointer), 0d);
        public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(BarPointer), 5d);

        #endregion

        #region Properties

        public CornerRadiusType CornerRadiusType
        {
            get => (CornerRadiusType)GetValue(CornerRadiusTypeProperty);
            set => SetValue(CornerRadiusTypeProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double Thickness
        {
            get => (double)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        #endregion
    }
}
