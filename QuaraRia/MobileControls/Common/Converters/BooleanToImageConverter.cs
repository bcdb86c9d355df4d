namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two image names (a radio button's on and off images).
    /// </summary>
    public class BooleanToImageConverter : BooleanToValueConverter<string>
    {
        /// <summary>
        /// Both names must be set where the converter is declared; an unset one converts to null.
        /// </summary>
        public string TrueImage { get; set; }

        public string FalseImage { get; set; }

        protected override string TrueValue => TrueImage;

        protected override string FalseValue => FalseImage;
    }
}
