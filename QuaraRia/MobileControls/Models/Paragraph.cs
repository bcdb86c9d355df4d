namespace MobileControls.Models
{
    /// <summary>
    /// One paragraph of a multi-paragraph dialog; tapping it opens <see cref="Link"/> when it has one.
    /// </summary>
    public class Paragraph
    {
        /// <summary>
        /// Shown as it is; tapping does nothing unless Link is set.
        /// </summary>
        public string Text { get; set; }

        /// <summary>A mailto: or web address, or null.</summary>
        public string Link { get; set; }
    }
}
