namespace MobileControls.Models.Interfaces
{
    /// <summary>
    /// The body of a common dialog in place of its message: an entry, a time or date picker, or paragraphs.
    /// </summary>
    public interface ICommonDialogContent
    {
        /// <summary>
        /// Whether the content holds what a button with <c>ValidateContent</c> may act on.
        /// </summary>
        bool Validate();
    }
}
