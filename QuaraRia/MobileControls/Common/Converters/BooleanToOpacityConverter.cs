namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two opacities, shown and hidden unless set otherwise.
    /// </summary>
    public class BooleanToOpacityConverter : BooleanToValueConverter<double>
    {
        /// <summary>
        /// Unless set otherwise, true gives 1 (fully shown) and false gives 0 (hidden).
        /// </summary>
        public double TrueOpacity { get; set; } = 1;

        public double FalseOpacity { get; set; }

        protected override double TrueValue => TrueOpacity;

        protected override double FalseValue => FalseOpacity;
    }
}
