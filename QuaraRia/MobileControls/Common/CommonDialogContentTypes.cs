using MobileControls.Models;

namespace MobileControls.Common
{
    /// <summary>
    /// Makes the contents a common dialog can show instead of a message.
    /// </summary>
    public static class CommonDialogContentTypes
    {
        /// <summary>
        /// Each call returns a new content, so two dialogs never share one entry's or picker's
        /// state.
        /// </summary>
        public static EntryContent GetEntry() => new EntryContent();

        public static TimePickerContent GetTimePicker() => new TimePickerContent();

        public static DatePickerContent GetDatePicker() => new DatePickerContent();

        public static MultiParagraphContent GetMultiParagrah() => new MultiParagraphContent();
    }
}
