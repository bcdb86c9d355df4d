/*
 * Describes a dialog's text, an optional link and image, up to two buttons and a Result string. By
 * default it closes on background taps, and both buttons get the same text colour and non-bold
 * text.
 */
using QuaraRia.Common.Constants;

namespace QuaraRia.Model
{
    public class DialogMessage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public EDialogMessageId Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public bool HasLink { get; set; }
        public string LinkText { get; set; }
        public string LinkValue { get; set; }
        public string ImageSource { get; set; }
        public bool Button1Visible { get; set; }
        public bool Button2Visible { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button1TextColor { get; set; } = "#FF5B6F81";
        public string Button2TextColor { get; set; } = "#FF5B6F81";
        public bool Button1IsBold { get; set; } = false;
        public bool Button2IsBold { get; set; } = false;
        /// <summary>
        /// Result has no default, so it stays null until set.
        /// </summary>
        public string Result { get; set; }
    }
}
