// Stand-in for Acr.UserDialogs (package not served here): the loading dialog and the toast the app shows,
// written to the program's output (Console.Out) instead of drawn on a screen.
using System;
using System.Threading;

namespace Acr.UserDialogs
{
    #region Enums

    /// <summary>
    /// Background of a loading dialog.
    /// </summary>
    public enum MaskType
    {
        Black,
        Gradient
    }

    /// <summary>
    /// Where a toast appears.
    /// </summary>
    public enum ToastPosition
    {
        Bottom,
        Top
    }

    #endregion

    /// <summary>
    /// A shown loading dialog; disposing it hides it.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
    }

    /// <summary>
    /// The dialogs the app shows.
    /// </summary>
    public interface IUserDialogs
    {
        /// <summary>
        /// Shows (unless show is false) a loading dialog with the title until it is disposed.
        /// </summary>
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        /// <summary>
        /// Shows a short message.
        /// </summary>
        void Toast(ToastConfig config);
    }

    /// <summary>
    /// What a toast shows and how.
    /// </summary>
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        internal string Message { get; }

        internal TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(3);

        internal ToastPosition Position { get; private set; } = ToastPosition.Bottom;

        public string Icon { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }

        public ToastConfig SetIcon(string icon)
        {
            Icon = icon;
            return this;
        }
    }

    /// <summary>
    /// Access to the dialogs (the Android head adds its Init here).
    /// </summary>
    public static partial class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();

        /// <summary>
        /// How many loading dialogs are on the screen (for the program playing the phone: the user waits while one shows).
        /// </summary>
        public static int LoadingShown => ProgressDialog.Shown;
    }

    /// <summary>
    /// The dialogs written to the program's output.
    /// </summary>
    internal class ConsoleUserDialogs : IUserDialogs
    {
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new ProgressDialog(title, show);
        }

        public void Toast(ToastConfig config)
        {
            Console.Out.WriteLine($"[Toast {config.Position.ToString().ToLowerInvariant()}, {config.Duration.TotalSeconds:0.#} s] {config.Message}");
        }
    }

    /// <summary>
    /// A loading dialog that reports when it shows and when it hides.
    /// </summary>
    internal class ProgressDialog : IProgressDialog
    {
        internal static int Shown;

        private readonly string _title;
        private bool _showing;

        internal ProgressDialog(string title, bool show)
        {
            _title = title;
            _showing = show;
            if (show)
            {
                Interlocked.Increment(ref Shown);
                Console.Out.WriteLine($"[Loading] {_title}");
            }
        }

        public void Dispose()
        {
            if (_showing)
            {
                _showing = false;
                Interlocked.Decrement(ref Shown);
                Console.Out.WriteLine($"[Loading done] {_title}");
            }
        }
    }
}
