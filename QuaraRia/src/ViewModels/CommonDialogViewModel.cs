/*
 * Backs a general popup whose look and behaviour come from one CommonDialogConfig received in
 * Initialize. The Is* flags derive from the config's Content type, so the page can show an entry,
 * a time picker, a date picker or several paragraphs. Buttons may first validate that content;
 * then the shared CloseThenRun pops the popup and runs the button's action, logging any exception
 * instead of letting it escape. CommonContextDialogViewModel uses the same CloseThenRun.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Mvvm;
using Prism.Navigation;
using QuaraRia.Common.Constants;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// View model of the "CommonDialog" popup: shows the <see cref="CommonDialogConfig"/> passed as
    /// "commonDialogConfig"; a button closes the popup, then runs its action.
    /// </summary>
    public class CommonDialogViewModel : BindableBase, IInitialize
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private CommonDialogConfig _config;

        #endregion

        #region Constructor

        public CommonDialogViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ButtonTappedCommand = new Command<DialogButton>(ExecuteButtonTappedCommand);
            ParagraphTappedCommand = new Command<Paragraph>(ExecuteParagraphTappedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #endregion

        #region Properties

        public ICommand ButtonTappedCommand { get; }

        public ICommand ParagraphTappedCommand { get; }

        /// <summary>Closes the dialog without a button, when the configuration allows it (background or back key).</summary>
        public ICommand CloseCommand { get; }

        public CommonDialogConfig Config => _config;

        /// <summary>
        /// With no config the is-checks on null give false, so every content flag is false.
        /// </summary>
        public bool IsEntry => _config?.Content is EntryContent;

        public bool IsTimePicker => _config?.Content is TimePickerContent;

        public bool IsDatePicker => _config?.Content is DatePickerContent;

        public bool IsMultiParagraph => _config?.Content is MultiParagraphContent;

        #endregion

        #region Methods

        public void Initialize(INavigationParameters parameters)
        {
            _config = parameters.GetValue<CommonDialogConfig>(NavigationParams.CommonDialogConfig);
            // Config and the Is* flags read _config and raise no change of their own; the empty
            // property name tells bindings to re-read every property.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Closes the popup the navigation service belongs to, then runs the action (when there is one).
        /// </summary>
        internal static async void CloseThenRun(INavigationService navigationService, Func<Task> action)
        {
            // Being async void, the caller cannot await or catch, so failures of GoBackAsync or of
            // the action are logged here.
            try
            {
                await navigationService.GoBackAsync();
                // Actions are optional, so a button may do nothing but close the popup.
                if (action != null)
                {
                    await action();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CloseThenRun));
            }
        }

        private void ExecuteButtonTappedCommand(DialogButton button)
        {
            // A null Content makes the comparison null == false, which is false, so the button
            // proceeds without validation; only an explicit false result keeps the popup open.
            if (button.ValidateContent && _config.Content?.Validate() == false)
            {
                return;
            }
            CloseThenRun(_navigationService, button.ButtonAction);
        }

        private async void ExecuteParagraphTappedCommand(Paragraph paragraph)
        {
            // Paragraphs without a link ignore taps; a link opens in the browser, and the popup
            // stays open.
            if (!string.IsNullOrEmpty(paragraph.Link))
            {
                await Browser.OpenAsync(new Uri(paragraph.Link));
            }
        }

        private async void ExecuteCloseCommand()
        {
            // When the config disallows it, background taps and the back key leave the popup open.
            if (_config.CloseWhenBackgroundIsClicked)
            {
                await _navigationService.GoBackAsync();
            }
        }

        #endregion
    }
}
