/*
 * Displays a general message dialog described by a DialogMessage that the caller passes in, then
 * returns that same object with its Result filled in. The button command records which button was
 * tapped and navigates back. The link command opens the message's LinkValue, in the mail composer
 * for mailto links and in the system browser otherwise. Both commands share the base CanNavigate
 * flag, so only one action runs at a time.
 */
using QuaraRia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogMessageViewModel : BaseViewModel
    {
        #region fields

        private DialogMessage _message;

        #endregion fields

        #region constructors

        public DialogMessageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            LinkCommand = new Command(ExecuteLinkCommand);
        }

        #endregion constructors

        #region commands

        public ICommand ButtonTappedCommand { get; set; }
        public ICommand LinkCommand { get; set; }

        #endregion commands

        #region properties
        public DialogMessage Message { get => _message; set => SetProperty(ref _message, value); }

        #endregion properties

        #region methods

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Message is set only when the caller supplies messageToDisplay; the view binds to it
            // for all text and link values.
            if (parameters.ContainsKey("messageToDisplay"))
            {
                Message = parameters.GetValue<DialogMessage>("messageToDisplay");
            }
        }



        /// <summary>
        /// Sends an email
        /// </summary>
        /// <param name="recipients">Recipients of message</param>
        public async Task SendEmail(List<String> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    To = recipients
                };
                // Opens the device mail composer with only the recipients filled in. Both catch
                // blocks log and return, so callers never receive an exception from this method.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                Logger.LogException(fbsEx);
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                // Some other exception occurred
            }
        }

        /// <summary>
        /// Handles the button being tapped
        /// </summary>
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter, such as "Button1" or "Button2", becomes the result
                    // the caller reads from the returned message.
                    Message.Result = obj.ToString();
                    var buttonTextForLogging = string.Empty;
                    // Only these two values map to button text for the log; any other parameter
                    // logs an empty name but is still returned as the result.
                    if (Message.Result == "Button1") buttonTextForLogging = Message?.Button1Text;
                    if (Message.Result == "Button2") buttonTextForLogging = Message?.Button2Text;
                    Logger.LogEvent($"User has pressed {buttonTextForLogging}. Dialog message type: {Message?.Id}");
                    var param = new NavigationParameters();
                    // The whole message object goes back, so the caller reads Result from the same
                    // instance it passed in.
                    param.Add("message", Message);
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the link being tapped
        /// </summary>
        private async void ExecuteLinkCommand(object obj)
        {
            Logger.LogEvent("User has pressed the link button. Launching LinkValue in browser (" + Message.LinkValue + ")");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // issues in xamarin.essentials where email button does not open email app on android
                    if (Message.LinkValue.StartsWith("mailto:"))
                    {
                        // Removes the seven characters of the mailto: prefix and passes the
                        // remainder as the single recipient.
                        await SendEmail(new List<string> { Message.LinkValue.Substring(7, Message.LinkValue.Length - 7) });
                    }
                    else
                    {
                        // Any link that does not start with mailto: must form an absolute URI;
                        // otherwise the Uri constructor throws and the catch logs it.
                        await Browser.OpenAsync(new Uri(Message.LinkValue));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion methods
    }
}
