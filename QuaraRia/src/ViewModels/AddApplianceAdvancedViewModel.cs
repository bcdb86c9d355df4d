/*
 * Drives the advanced network step of adding an appliance, where the user may type a Wi-Fi name,
 * fill in static IP and proxy fields, enter the Wi-Fi password in a dialog and pass the settings
 * on to a connecting dialog. Initialize can restore the pending add request from Akavache's
 * in-memory cache and sets the SSID length limit from a BLE firmware flag. OnNavigatedTo handles
 * values handed back by other pages: a Wi-Fi name, the answer to a cancel confirmation, or a
 * connection result that either moves on to zone assignment or shows an error dialog that leads
 * back to the device search. Every command except the password toggle checks the base CanNavigate
 * flag, clears it while its work runs and restores it afterwards, so taps made during a navigation
 * are ignored.
 */
using Akavache;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using Prism.Navigation;
using QuaraRia.BLE;
using Prism;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using System.Collections.Generic;

namespace QuaraRia.ViewModels
{
    public class AddApplianceAdvancedViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Injected dialog definitions: the ConfirmCancel title is compared in OnNavigatedTo to
        /// recognise which dialog has returned, and WiFiNameTooLong is shown by the Next command.
        /// </summary>
        private readonly Common.Constants.DialogMessages _dialogMessages;

        /// <summary>
        /// Starts as an empty request so the Id in log lines has an object to read; Initialize
        /// swaps in the cached copy when asked to.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();

        /// <summary>
        /// Filled from the "allowSSIDEntry" navigation parameter; when true, ValidateFields may
        /// check the SSID field.
        /// </summary>
        private bool _allowSSIDEntry = false;

        /// <summary>
        /// Holds every value the user edits on this page; its blank or filled fields decide both
        /// summary labels, and the whole object is passed to the connecting dialog as
        /// "networkSettings".
        /// </summary>
        private ApplianceNetworkSettings _applianceNetworkSettings = new ApplianceNetworkSettings();

        private bool _isProxyVisible = false;

        private bool _isStaticIPVisible;

        /// <summary>
        /// Starts at the text UpdateStaticProxyDisplay gives when all proxy fields are blank.
        /// </summary>
        private string _proxyLabelText = LanguageResources.None;

        private bool _showPassword;

        /// <summary>
        /// Starts at the text UpdateStaticProxyDisplay gives when all static IP fields are blank.
        /// </summary>
        private string _staticIPLabelText = LanguageResources.Auto;

        /// <summary>
        /// Stays 0 until Initialize sets it to 32 or 20; it limits both the SSID length check and
        /// the password entry.
        /// </summary>
        private int _sSIDMaxLength;

        #endregion Fields

        public AddApplianceAdvancedViewModel(INavigationService navigationService, Common.Constants.DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            HelpCommand = new Command(ExecuteHelpCommand);
            NextCommand = new Command(ExecuteNextCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);
            ShowHidePasswordCommand = new Command(() => ShowPassword = !ShowPassword);
        }

        #region Properties

        public ICommand HelpCommand { get; set; }

        public ICommand ShowHidePasswordCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand ExpandSectionCommand { get; set; }

        /// <summary>
        /// Assigned from outside this class and run by ExpandSectionCommand with "Proxy"; if
        /// nothing is assigned, the null-conditional call skips it.
        /// </summary>
        public Action ProxyTitleTappedAction { get; set; }

        /// <summary>
        /// Run by ExpandSectionCommand with "StaticIP"; may stay null without error.
        /// </summary>
        public Action StaticIPTitleTappedAction { get; set; }

        public AddApplianceRequest AddApplianceRequest
        {
            get { return _addApplianceRequest; }
            set { SetProperty(ref _addApplianceRequest, value); }
        }

        public bool IsProxyVisible
        {
            get { return _isProxyVisible; }
            set { SetProperty(ref _isProxyVisible, value); }
        }

        public bool IsStaticIPVisible
        {
            get { return _isStaticIPVisible; }
            set { SetProperty(ref _isStaticIPVisible, value); }
        }

        public ApplianceNetworkSettings ApplianceNetworkSettings
        {
            get { return _applianceNetworkSettings; }
            set { SetProperty(ref _applianceNetworkSettings, value); }
        }

        public string ProxyLabelText
        {
            get { return _proxyLabelText; }
            set { SetProperty(ref _proxyLabelText, value); }
        }

        public string StaticIPLabelText
        {
            get { return _staticIPLabelText; }
            set { SetProperty(ref _staticIPLabelText, value); }
        }

        public bool AllowSSIDEntry
        {
            get { return _allowSSIDEntry; }
            set { SetProperty(ref _allowSSIDEntry, value); }
        }

        public bool ShowPassword
        {
            get { return _showPassword; }
            set { SetProperty(ref _showPassword, value); }
        }

        public int SSIDMaxLength
        {
            get { return _sSIDMaxLength; }
            set { SetProperty(ref _sSIDMaxLength, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Because the method is async void, no caller can observe its failures, so all work sits
        /// inside a try and exceptions are only logged.
        /// </summary>
        public async override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Both the key must be present and its value true before the default request is
                // replaced by the object cached under "AddApplianceRequest".
                if (parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
                {
                    AddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                }

                if (parameters.ContainsKey("allowSSIDEntry"))
                {
                    AllowSSIDEntry = parameters.GetValue<bool>("allowSSIDEntry");
                }

                // Firmware that allows an MTU request gets a limit of 32 characters, otherwise 20;
                // the same number caps the SSID on Android and the password entry.
                SSIDMaxLength = BLECache.FirmwareVersionAllowsMTURequest ? 32 : 20;
            }
            catch(Exception exc)
            {
                Logger.LogException(exc);
            }
        }

        /// <summary>
        /// Runs on every arrival at this page, including returns from the dialogs this page opens,
        /// and sorts out what came back by which parameter keys are present.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Recomputes both summary labels from the current settings each time the page is
                // shown.
                UpdateStaticProxyDisplay();

                // Detect Wifi name coming from the static settings
                if (parameters.ContainsKey("wifiSSID"))
                {
                    var wifiSSID = parameters.GetValue<string>("wifiSSID");
                    // Writes into the existing settings object, so the other values the user
                    // already entered are kept.
                    ApplianceNetworkSettings.SSID = wifiSSID;
                }

                if (parameters.ContainsKey("message"))
                {
                    try
                    {
                        // Commands are blocked while the dialog answer is handled; the finally
                        // restores the flag even if the navigation below throws.
                        CanNavigate = false;
                        DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                        // Only the cancel-confirmation dialog is acted on here; a message from any
                        // other dialog is ignored.
                        if (dialogMessage.Title == _dialogMessages.ConfirmCancel.Title)
                        {
                            string buttonClicked = dialogMessage.Result;
                            switch (buttonClicked)
                            {
                                // The user confirmed the cancel: open BLE connections are closed
                                // without waiting, cached AddApplianceRequest objects are dropped
                                // from memory, then the app returns to the root page.
                                case "Button2":
                                    //We want to go to the landing page
                                    _ = CloseActiveBleConnectionsIfAny();
                                    await Akavache.BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                                    Logger.LogEvent("Navigating back to root from AddApplianceAdvancedViewModel.");
                                    await NavigationService.GoBackToRootAsync();
                                    break;
                                // Button1 and any other value leave the user on this page with
                                // their entries intact.
                                case "Button1":
                                default:
                                    //We want to stay on this page
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }

                //we've connected to the appliance, so we can move onto the next page
                if (parameters.ContainsKey("connectionResult"))
                {
                    try
                    {
                        CanNavigate = false;
                        var connectionResult = parameters.GetValue<ConnectToApplianceResult>("connectionResult");
                        // On success BLE connections are closed without awaiting, and the next
                        // page is told to load the request from the in-memory cache.
                        if (connectionResult == ConnectToApplianceResult.ConnectionSucceeded)
                        {
                            _ = CloseActiveBleConnectionsIfAny();
                            NavigationParameters navigationParameters = new NavigationParameters();

                            //We are sending this in case the app gets killed on the WiFi switch
                            navigationParameters.Add("loadFromCache", true);
                            
                            await NavigationService.NavigateAsync("AddApplianceToZone", navigationParameters);
                        }
                        else
                        {
                            // Any result other than success opens an error dialog that a tap on
                            // the background cannot close; its single OK button runs
                            // AddNewApplianceSSIDSearch.
                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.CantConnectToApplianceBLETitle, LanguageResources.CantConnectToApplianceDetail, "", "OnNavigatedTo");
                            commonDialogConfig.Image = "gr_pop_hub_error";
                            List<DialogButton> buttons = new List<DialogButton>();
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.OKUppercase, ButtonAction = AddNewApplianceSSIDSearch });
                            commonDialogConfig.Buttons = buttons;
                            commonDialogConfig.CloseWhenBackgroundIsClicked = false;
                            NavigationParameters param = new NavigationParameters();
                            param.Add("commonDialogConfig", commonDialogConfig);
                            await NavigationService.NavigateAsync("CommonDialog", param);
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
            finally
            {
                // Catches the case where an exception leaves before either inner finally ran, such
                // as one thrown while refreshing labels or reading the SSID.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// The press is logged even when CanNavigate is false and the command does nothing else.
        /// </summary>
        private async void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the help button. Appliance Id: " + AddApplianceRequest?.Id + ".");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("cardsList", InfoCardLists.HelpAdvancedLanInfoCards);
                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The parameter's text selects the section: "Proxy" or "StaticIP" runs the matching
        /// action, any other text only refreshes the labels, and a null parameter throws inside the
        /// try and is logged.
        /// </summary>
        private void ExecuteExpandSectionCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (obj.ToString() == "Proxy")
                    {
                        Logger.LogEvent("User has pressed on expand/collapse proxy settings. Appliance Id: " + AddApplianceRequest?.Id);
                        ProxyTitleTappedAction?.Invoke();
                    }
                    else if (obj.ToString() == "StaticIP")
                    {
                        Logger.LogEvent("User has pressed on expand/collapse StaticIP settings. Appliance Id: " + AddApplianceRequest?.Id);
                        StaticIPTitleTappedAction?.Invoke();
                    }

                    UpdateStaticProxyDisplay();
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Labels summarise the settings: the static label reads Auto only while all five static
        /// fields are null or whitespace, and the proxy label reads None only while all four proxy
        /// fields are. For example, filling just DnsServer2 shows the StaticIP text, and filling
        /// just ProxyPort with "8080" shows ManualProxy.
        /// </summary>
        private void UpdateStaticProxyDisplay()
        {
            Logger.LogEvent("Executing UpdateStaticProxyDisplay. Appliance Id: " + AddApplianceRequest?.Id + ".");
            if (string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIP) && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPGateway) &&
               string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPSubnet) && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer1) &&
               string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer2))
            {
                StaticIPLabelText = LanguageResources.Auto;
            }
            else
            {
                StaticIPLabelText = LanguageResources.StaticIP;
            }

            if (string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyAddress) && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPort) &&
                string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyUsername) && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPassword))
            {
                ProxyLabelText = LanguageResources.None;
            }
            else
            {
                ProxyLabelText = LanguageResources.ManualProxy;
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the next button. Appliance Id: " + AddApplianceRequest?.Id + ".");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ValidateFields())
                    {
                        // The length check applies only on Android; with a limit of 20, a
                        // 25-character name shows the too-long dialog there, while other platforms
                        // go on to the password dialog.
                        if (ApplianceNetworkSettings.SSID.Length > SSIDMaxLength && Device.RuntimePlatform == Device.Android)
                        {
                            Logger.LogEvent("WiFi name is too long. Appliance Id: " + AddApplianceRequest?.Id + ".");
                            await ShowSimpleDialogMessage(_dialogMessages.WiFiNameTooLong);
                        }
                        else
                        {
                            // Define the password entry content
                            var passwordEntry = CommonDialogContentTypes.GetEntry();
                            passwordEntry.Placeholder = LanguageResources.Password;
                            passwordEntry.IsPassword = true;
                            passwordEntry.AutoCapitalFirstLetter = false;
                            // The password entry reuses the SSID limit, so it also accepts at most
                            // 20 or 32 characters.
                            passwordEntry.MaxLength = SSIDMaxLength;

                            // Define the content controls
                            var commonDialogConfig = new CommonDialogConfig(passwordEntry, "ExecuteNextCommand");
                            commonDialogConfig.TitleText = LanguageResources.WifiPassword;
                            List<DialogButton> buttons = new List<DialogButton>();
                            // Cancel has no action, so the dialog simply closes and the password
                            // is not stored.
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                            // Connect copies the typed password into the settings and only then
                            // opens the connecting dialog in BLE-write mode with the whole
                            // settings object; the log line runs after that navigation call
                            // completes.
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Connect, Style = (Style)Application.Current.Resources["popupButtonLabelPurpleNoHeight"], ButtonAction = async () =>
                            {
                                ApplianceNetworkSettings.WifiPassword = passwordEntry.EntryText;
                                NavigationParameters param = new NavigationParameters();
                                param.Add("connectToApplianceDialogType", ConnectToApplianceDialogType.BLEWriteCharacteristics);
                                param.Add("networkSettings", ApplianceNetworkSettings);
                                await NavigationService.NavigateAsync("DialogConnectingToAppliance", param);
                                Logger.LogEvent("User entered WiFi password. Starting to send to appliance");
                            }, ValidateContent = true });
                            commonDialogConfig.Buttons = buttons;
                            // The password dialog can be left only through one of its buttons.
                            commonDialogConfig.CloseWhenBackgroundIsClicked = false;

                            NavigationParameters dialogParam = new NavigationParameters();
                            dialogParam.Add("commonDialogConfig", commonDialogConfig);
                            await NavigationService.NavigateAsync("CommonDialog", dialogParam);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The SSID is checked only when entry is allowed and the field is empty, so a filled name
        /// such as "Home" passes without validation, and when entry is not allowed the SSID always
        /// passes. The proxy and static checks use &amp;&amp;, so they stop at the first field that
        /// fails and the fields after it are not validated. Proxy username and password are not
        /// checked here.
        /// </summary>
        private bool ValidateFields()
        {
            Logger.LogEvent("Executing ValidateFields. Appliance Id: " + AddApplianceRequest?.Id + ".");
            bool isSSIDOk = false;
            bool isProxyAndStaticSectionOk = false;

            if (AllowSSIDEntry && string.IsNullOrEmpty(ApplianceNetworkSettings.SSID))
            {
                isSSIDOk = ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.SSID));
            }
            else
            {
                isSSIDOk = true;
            }

            isProxyAndStaticSectionOk = ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.ProxyAddress)) &&
                                        ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.ProxyPort)) &&
                                        ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.StaticIP)) &&
                                        ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.StaticIPGateway)) &&
                                        ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.StaticIPSubnet)) &&
                                        ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.DnsServer1)) &&
                                        ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.DnsServer2));
            Logger.LogEvent($"Validation completed. Is SSID Ok: {isSSIDOk}. Is proxy and Static OK: {isProxyAndStaticSectionOk}. Appliance Id: {AddApplianceRequest?.Id}.");

            return isSSIDOk && isProxyAndStaticSectionOk;
        }

        /// <summary>
        /// Returns to the previous page; as with the other commands, a second tap during the
        /// navigation is ignored.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button. Navigating back from AddApplianceAdvancedViewModel. Appliance Id: " + AddApplianceRequest?.Id + ".");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// OK action of the connection-error dialog: it opens the device search page in
        /// AddAppliance mode and, unlike the commands, does not touch CanNavigate.
        /// </summary>
        private async Task AddNewApplianceSSIDSearch()
        {
            // Go back to the Search For Devices page
            NavigationParameters navigatingParam = new NavigationParameters();
            navigatingParam.Add("pageType", AddEditApplianceBLEPageType.AddAppliance);
            await NavigationService.NavigateAsync("AddEditApplianceBLE", navigatingParam);
        }

        #endregion Methods
    }
}
