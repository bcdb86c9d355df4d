using System.Collections.Generic;
using MobileControls.Model.ControlModels;
using MobileControls.Models.Interfaces;

namespace MobileControls.Models
{
    /// <summary>
    /// What the app's "CommonDialog" page shows: a title with a message or a content, an optional image and the
    /// buttons; passed to it as the navigation parameter "commonDialogConfig".
    /// </summary>
    public class CommonDialogConfig
    {
        #region Constructors

        /// <summary>A message dialog; <paramref name="source"/> names the command that opened it.</summary>
        public CommonDialogConfig(string title, string message, string errorCode = "", string source = "")
        {
            // Content stays null here, so this dialog carries a message.
            TitleText = title;
            MessageText = message;
            ErrorCode = errorCode;
            Source = source;
        }

        /// <summary>A dialog whose body is a content (entry, picker, paragraphs).</summary>
        public CommonDialogConfig(ICommonDialogContent content, string callerMethodName = null)
        {
            // MessageText and ErrorCode stay null here rather than empty, and TitleText stays null
            // until it is set.
            Content = content;
            Source = callerMethodName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Settable, so a content dialog can be given a title after it is built.
        /// </summary>
        public string TitleText { get; set; }

        /// <summary>
        /// MessageText, ErrorCode, Source and Content have no setters, so a config's kind is fixed
        /// when it is built.
        /// </summary>
        public string MessageText { get; }

        /// <summary>An error code shown with the message, or empty.</summary>
        public string ErrorCode { get; }

        /// <summary>The command that opened the dialog (for the log).</summary>
        public string Source { get; }

        public ICommonDialogContent Content { get; }

        /// <summary>The name of the image shown above the title, or null.</summary>
        public string Image { get; set; }

        /// <summary>The buttons in order; a tap closes the dialog and runs the button's action.</summary>
        public List<DialogButton> Buttons { get; set; } = new List<DialogButton>();

        /// <summary>Whether a tap beside the dialog closes it without running a button.</summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        #endregion
    }
}
