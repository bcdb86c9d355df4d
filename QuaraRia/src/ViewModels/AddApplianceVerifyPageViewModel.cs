/*
 * Drives the page where a user identifies an appliance before it is added to a site, either by
 * scanning a code or by typing an ID and PIN. Initialize chooses between a version-blocked step
 * and the normal instructions. OnNavigatedTo shows the info cards once per user and splits any
 * scanned code into ApplianceId and Pin. The Next command checks the entries, asks the API to
 * verify them, and then branches on the result code: it shows a dialog, or caches an
 * AddApplianceRequest in the in-memory BlobCache for later pages and navigates on. Every command
 * shares the CanNavigate flag: it returns early when the flag is false, clears it while working
 * and sets it back in a finally block, so a double tap does not start a second navigation.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class AddApplianceVerifyPageViewModel : BaseViewModel
    {
        #region -- Private helpers --

        /// <summary>
        /// API client, used only by ExecuteNextCommand for the VerifyApplianceIdAndCode call.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Preset dialog messages shown by the Next command's validation and error paths.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Holds the ID exactly as typed or scanned; the ApplianceId getter uppercases it on every
        /// read.
        /// </summary>
        private string _applianceId;
        private string _buttonText;
        /// <summary>
        /// CodeScanned, ManualEntry and ShowInstructions select the visible panel. The command
        /// methods and ParseQRCode set all three together, leaving one of them true after each such
        /// change.
        /// </summary>
        private bool _codeScanned = false;
        /// <summary>
        /// Set when the version helper reports false. The page then shows only the blocking
        /// message, and its button makes ExecuteNextCommand go back.
        /// </summary>
        private bool _isStep0Visible;
        private bool _manualEntry = false;
        private string _pin;
        private string _title;
        /// <summary>
        /// Starts true so the instructions panel is the default until Initialize decides.
        /// </summary>
        private bool _showInstructions = true;
        /// <summary>
        /// Site the appliance will join. It stays Guid.Empty when no "siteId" parameter arrives,
        /// and it is sent with the verify call, stored in the cached request and written to every
        /// log line.
        /// </summary>
        private Guid _siteId;

        /// <summary>
        /// Chooses where a confirmed cancel goes: true goes back one page, false goes back to the
        /// navigation root.
        /// </summary>
        private bool _fromZoneSettings;
        #endregion

        #region -- Public properties --

        public string ApplianceId
        {
            // Uppercases on read, so bindings, logs and the API call all see "AB12CD" for a typed
            // "ab12cd". A null backing value reads as null. SetProperty compares the raw value, so
            // retyping the same letters in another case still raises a change.
            get => _applianceId?.ToUpper();
            set => SetProperty(ref _applianceId, value);
        }

        public string Pin
        {
            get => _pin;
            set => SetProperty(ref _pin, value);
        }

        public bool CodeScanned
        {
            get => _codeScanned;
            set => SetProperty(ref _codeScanned, value);
        }

        public bool ManualEntry
        {
            get => _manualEntry;
            set => SetProperty(ref _manualEntry, value);
        }

        public bool ShowInstructions
        {
            get => _showInstructions;
            set => SetProperty(ref _showInstructions, value);
        }

        public bool IsStep0Visible
        {
            get => _isStep0Visible;
            set => SetProperty(ref _isStep0Visible, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        public ICommand BackCommand { get; set; }

        public ICommand ManualEntryCommand { get; set; }

        public ICommand ShowInfocardsCommand { get; set; }

        public ICommand HelpLinkCommand { get; set; }

        public ICommand ScanBarcodeCommand { get; set; }

        public ICommand NextCommand { get; set; }

        #endregion

        #region -- Constructor --

        public AddApplianceVerifyPageViewModel(
                             INavigationService navigationService,
                             IAPIService apiService,
                             DialogMessages dialogMessages)
                             : base(navigationService)
        {
            // Each command is bound to a private Execute method; all of them share the CanNavigate
            // guard from the base class.
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            BackCommand = new Command(ExecuteBackCommand);
            ManualEntryCommand = new Command(ExecuteManualEntryCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
            // Command takes an Action, so the Task-returning help method is wrapped in an async
            // lambda that passes null for its unused parameter.
            HelpLinkCommand = new Command(async () => await ExecuteHelpLinkCommand(null));
            ScanBarcodeCommand = new Command(ExecuteScanBarcodeCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Runs before OnNavigatedTo. It sets up the step 0 or instructions view, the initial
        /// command lock, and the optional origin and site parameters.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // When the version helper reports false, the page switches to step 0: an
            // invalid-version title, no instructions, and an OK button that ExecuteNextCommand
            // turns into going back.
            var iOSVersionHelper = DependencyService.Get<QuaraRia.Common.DependancyService.IOSVersionHelper>();
            if (!iOSVersionHelper.IsGreaterThanAndroid6())
            {
                IsStep0Visible = true;
                Title = LanguageResources.InvalidVersionTitle;
                ShowInstructions = false;
                ButtonText = LanguageResources.OKUppercase;
            }
            else
            {
                ShowInstructions = true;
                IsStep0Visible = false;
                Title = LanguageResources.ApplianceID;
                ButtonText = LanguageResources.NextUppercase;
            }

            // Commands stay locked while the info cards are due. The preference key appends
            // App.CurrentUserId and defaults to true, so a user who has never dismissed the cards
            // is blocked until OnNavigatedTo has shown them.
            if(IsStep0Visible == false && Preferences.Get(string.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), true) == true)
            {
                CanNavigate = false;
            }
            else
            {
                CanNavigate = true;
            }

            // Both parameters are optional; without them the fields keep false and Guid.Empty.
            if (parameters.ContainsKey("fromZoneSettings"))
            {
                _fromZoneSettings = parameters.GetValue<bool>("fromZoneSettings");
            }

            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }

        }

        /// <summary>
        /// Declared async void, so nothing awaits it; exceptions are caught and logged here instead
        /// of escaping.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Recomputed on every arrival. After the cards have been shown the preference is
                // false, so returning from InfoCardPage lands in the else branch and unlocks the
                // commands.
                if (IsStep0Visible == false && Preferences.Get(string.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), true) == true)
                {
                    CanNavigate = false;
                }
                else
                {
                    CanNavigate = true;
                }

                // When a "qr_code" parameter is present on arrival, its text is split into ID and
                // PIN before the info card check.
                if (parameters.ContainsKey("qr_code"))
                {
                    string code = parameters.GetValue<string>("qr_code");

                    ParseQRCode(code);
                }

                // The cards are opened before the preference is cleared. If the navigation throws,
                // the preference stays true and the cards are tried again on the next arrival.
                // Until then CanNavigate stays false.
                if (IsStep0Visible == false && Preferences.Get(string.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), true) == true)
                {
                    var param = new NavigationParameters()
                                {
                                    { "cardsList",  InfoCardLists.AddZoneApplianceInfoCards }
                                };
                    await NavigationService.NavigateAsync("InfoCardPage", param);
                    Preferences.Set(string.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Hides the soft keyboard through the platform IKeyboardHelper whenever this page is
            // left.
            DependencyService.Get<QuaraRia.Common.DependancyService.IKeyboardHelper>().HideKeyboard();
        }

        #endregion

        #region -- private Execute Command Methods--

        /// <summary>
        /// Back has three outcomes depending on state: step 0 goes back, the instructions view asks
        /// for confirmation, and the manual or scanned view returns to the instructions.
        /// </summary>
        async private void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Site Id: {_siteId}.");

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                //If Step 0: Use an invalid phone Go Back 
                if (IsStep0Visible)
                {
                    Logger.LogEvent("Navigating back from AddApplianceVerifyPageViewModel.");
                    await NavigationService.GoBackAsync();
                }

                if (ShowInstructions)
                {
                    // Cancel confirmation. No carries no action; Yes clears any cached
                    // AddApplianceRequest and leaves the add flow.
                    var config = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "", nameof(ExecuteBackCommand));
                    var configButtons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                    configButtons.Add(new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.NoUppercase });
                    configButtons.Add(
                        new MobileControls.Model.ControlModels.DialogButton
                        {
                            ButtonText = LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                // The Yes action runs from the dialog, outside this command's own
                                // guard, so it locks and unlocks CanNavigate itself around its
                                // navigation.
                                CanNavigate = false;

                                try
                                {
                                    // Drops any request cached by an earlier successful Next, so
                                    // it does not stay in the in-memory cache after the flow is
                                    // cancelled.
                                    await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                                    if (_fromZoneSettings)
                                    {
                                        Logger.LogEvent("Navigating back from AddApplianceVerifyPageViewModel.");
                                        await NavigationService.GoBackAsync();
                                    }
                                    else
                                    {
                                        Logger.LogEvent("Navigating back to root from AddApplianceVerifyPageViewModel.");
                                        await NavigationService.GoBackToRootAsync();
                                    }
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        }
                    );
                    config.Buttons = configButtons;

                    var parameters = new NavigationParameters()
                            {
                                {
                                    "commonDialogConfig", config
                                }
                            };

                    INavigationParameters commonDialogParamApplianceId = parameters;
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                }
                else
                {
                    // From manual entry or the scanned view, Back returns to the instructions
                    // panel without leaving the page.
                    ManualEntry = false;
                    CodeScanned = false;
                    ShowInstructions = true;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs on every exit path, so the ID and PIN are cleared whichever branch was
                // taken.
                ApplianceId = string.Empty;
                Pin = string.Empty;
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Switches to manual entry with empty fields. The command parameter is expected to be the
        /// Entry control to focus.
        /// </summary>
        private void ExecuteManualEntryCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the manual entry button. Site Id: {_siteId}.");

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                ManualEntry = true;
                CodeScanned = false;
                ShowInstructions = false;
                ApplianceId = string.Empty;
                Pin = string.Empty;

                // A parameter that is not an Entry throws on this cast. The catch logs it, and the
                // panel flags set above keep their new values.
                var control = (Entry)obj;
                control.Focus();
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

        /// <summary>
        /// Checks in order: platform version, non-blank ID, non-blank PIN, ID format and network
        /// access, and only then calls the API. Each failed check returns early, and the finally
        /// block unlocks the commands.
        /// </summary>
        async private void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {_siteId}.");

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                var iOSVersionHelper = DependencyService.Get<QuaraRia.Common.DependancyService.IOSVersionHelper>();
                var isGreaterThan = iOSVersionHelper.IsGreaterThanAndroid6();

                // In step 0 the button reads OK and only navigates back.
                if (isGreaterThan == false)
                {
                    Logger.LogEvent("Navigating back from AddApplianceVerifyPageViewModel.");
                    await NavigationService.GoBackAsync();
                    return;
                }

                //Validate that the user has entered an ID
                if (string.IsNullOrWhiteSpace(ApplianceId))
                {
                    await ShowSimpleDialogMessage(_dialogMessages.Add_NoID);
                    return;
                }

                //Validate that the user has entered the pin
                if (string.IsNullOrWhiteSpace(Pin))
                {
                    await ShowSimpleDialogMessage(_dialogMessages.Add_NoPin);
                    return;
                }

                // The pattern accepts only whole groups of 12 hex digits in either case, after
                // trimming. "0A1B2C3D4E5F" (12 digits) passes, "0A1B2C3D4E5" (11) fails, and 24
                // digits pass as two groups. Blank input does not reach this check because of the
                // tests above.
                if (System.Text.RegularExpressions.Regex.IsMatch(ApplianceId.Trim(), @"^([0-9A-Fa-f]{2}[0-9A-Fa-f]{2}[0-9A-Fa-f]{4}[0-9A-Fa-f]{4})*$") == false)
                {
                    Logger.LogEvent($"User has not entered a valid GDID. Appliance Id: {ApplianceId}");
                    await ShowSimpleDialogMessage(_dialogMessages.AddApplicance_InvalidApplicanceIdEntered);
                    return;
                }

                try
                {
                    // Without internet access the method returns without calling the API or
                    // showing a message; the outer finally still unlocks the commands.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        return;
                    }

                    // The loading dialog stays up across the API call and the handling of its
                    // result, and is disposed when the using block ends.
                    using (IProgressDialog loadingDialog = _dialogs.Loading(LanguageResources.Verifying, null, null, true, MaskType.Black))
                    {
                        Logger.LogEvent($"Calling API to get appliance verification result. Site Id: {_siteId}. Appliance Id: {ApplianceId.Trim()}.");
                        //Call API to do appliance verification
                        var verifyApplianceResult = await _apiService.VerifyApplianceIdAndCode(ApplianceId.Trim().ToUpper(), Pin.Trim(), _siteId);

                        var verifyResult = verifyApplianceResult;
                        var verifyResultCode = verifyResult.ResultCode;
                        // Result codes as handled here: 0 invalid ID or PIN, 1 valid, 2 already in
                        // this site, 3 in a different site, 4 linked to another user. Any other
                        // value shows the generic add-appliance error.
                        switch (verifyResultCode)
                        {
                            case 0:

                                //Fail: Validation error.  
                                //      e.ExtraVerificationInfo != null && e.ExtraVerificationInfo.InfoType == VerifyOrAddApplianceExtraVerificationInfoType.WrongMobileApp
                                //      Display dialgo message to user telling them they are using wrong app. 
                                if (verifyResult.ExtraVerificationInfo != null &&
                                    verifyResult.ExtraVerificationInfo.InfoType == VerifyOrAddApplianceExtraVerificationInfoType.WrongMobileApp &&
                                    verifyResult.ExtraVerificationInfo.AlternativeMobileApp != null)
                                {
                                    // When the API names an alternative app, the dialog tells the
                                    // user to get it. The store link is picked by platform:
                                    // PlayUrl on Android, AppleUrl otherwise.
                                    Logger.LogEvent($"Appliance Id and pin are invalid. ID entered is valid for {verifyResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName}. Id: {ApplianceId.Trim()}");
                                    var content = CommonDialogContentTypes.GetMultiParagrah();

                                    content.TextCollection.Add(new Paragraph
                                    {
                                        Text = string.Format(LanguageResources.ItLooksLikeYouAreUsingTheWrongApp, verifyResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName),
                                    });

                                    content.TextCollection.Add(new Paragraph
                                    {
                                        Text = string.Format(LanguageResources.GetTheApp, verifyResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName),
                                        Link = Device.RuntimePlatform == "Android" ? verifyResult.ExtraVerificationInfo.AlternativeMobileApp.PlayUrl : verifyResult.ExtraVerificationInfo.AlternativeMobileApp.AppleUrl,
                                    });

                                    var commonDialogConfig = new CommonDialogConfig(content, nameof(ExecuteNextCommand));
                                    commonDialogConfig.TitleText = LanguageResources.InvalidID;
                                    commonDialogConfig.Image = "gr_pop_error";
                                    var buttons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                                    buttons.Add(new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.OKUppercase });
                                    commonDialogConfig.Buttons = buttons;

                                    var commonDialogParamApplianceId = new NavigationParameters()
                                    {
                                        {
                                            "commonDialogConfig", commonDialogConfig
                                        }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                                }
                                else
                                {
                                    // With no alternative app given, a generic invalid-ID dialog
                                    // shows the detail text and a contact-support link.
                                    Logger.LogEvent($"Appliance ID and Pin invalid. Site Id: {_siteId}. Appliance Id: {ApplianceId.Trim()}.");

                                    #region Multi-paragraph Dialog Content

                                    var content = CommonDialogContentTypes.GetMultiParagrah();
                                    content.TextCollection.Add(new Paragraph
                                    {
                                        Text = LanguageResources.InvalidApplianceIDDetail
                                    });

                                    content.TextCollection.Add(new Paragraph
                                    {
                                        Text = LanguageResources.ContactSupport,
                                        Link = "mailto:support@vendor.example"
                                    });

                                    #endregion
                                    var commonDialogConfig = new CommonDialogConfig(content, nameof(ExecuteNextCommand));
                                    commonDialogConfig.TitleText = LanguageResources.InvalidID;
                                    commonDialogConfig.Image = "gr_pop_error";
                                    var buttons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                                    buttons.Add(new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.OKUppercase });
                                    commonDialogConfig.Buttons = buttons;

                                    var commonDialogParamApplianceId = new NavigationParameters()
                                    {
                                        {
                                            "commonDialogConfig", commonDialogConfig
                                        }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                                }

                                break;

                            case 1:
                                // Valid pair: the appliance details and _siteId are stored under
                                // the key "AddApplianceRequest", and the next page is told to load
                                // from the cache.
                                Logger.LogEvent($"Appliance ID and Pin are valid.  Adding addApplianceRequest to cache for use in future pages. Site Id: {_siteId}. Appliance Id: {verifyResult.DirectAppliance?.Id.Trim()}.");

                                await BlobCache.InMemory.InsertObject("AddApplianceRequest", new AddApplianceRequest
                                {
                                    Id = verifyResult.DirectAppliance.Id,
                                    SecurityCode = verifyResult.DirectAppliance.SecurityCode,
                                    ProductModelName = verifyResult.DirectAppliance.ProductModelName,
                                    BLEIdentifier = verifyResult.DirectAppliance.BLEIdentifier,
                                    SiteId = _siteId
                                });

                                var loadFromCacheParam = new NavigationParameters()
                                {
                                    {
                                        "loadFromCache", true
                                    }
                                };

                                // The "../" prefix makes Prism remove this page while opening
                                // AddApplianceName, so going back from there does not return to
                                // the verify step.
                                await NavigationService.NavigateAsync("../AddApplianceName", loadFromCacheParam);
                                break;

                            case 2:

                                // Already in this site: the only button clears the cached request
                                // and returns to the navigation root.
                                Logger.LogEvent($"Appliance already linked to a zone in current site. Site Id: {_siteId}. Appliance Id: {verifyResult.DirectAppliance?.Id.Trim()}.");

                                var commonDialogAlreadyAddedToSiteConfig = new CommonDialogConfig(LanguageResources.ApplianceAlreadyAdded, LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail, "", nameof(ExecuteNextCommand));
                                commonDialogAlreadyAddedToSiteConfig.Image = "gr_whatzone";
                                var alreadyAddedToSiteButtons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                                alreadyAddedToSiteButtons.Add(
                                    new MobileControls.Model.ControlModels.DialogButton
                                    {
                                        ButtonText = LanguageResources.CheckApplianceListUppercase,
                                        ButtonAction = async () =>
                                        {
                                            await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                                            Logger.LogEvent("Navigating back to root from AddApplianceVerifyPageViewModel.");
                                            await NavigationService.GoBackToRootAsync();
                                        }
                                    });

                                commonDialogAlreadyAddedToSiteConfig.Buttons = alreadyAddedToSiteButtons;

                                var commonDialogAlreadyAddedToSiteParam = new NavigationParameters()
                                {
                                    {
                                        "commonDialogConfig", commonDialogAlreadyAddedToSiteConfig
                                    }
                                };

                                await NavigationService.NavigateAsync("CommonDialog", commonDialogAlreadyAddedToSiteParam);
                                break;

                            case 3:

                                // In a different site: the only button clears ID and PIN so the
                                // user can try another appliance without leaving this page.
                                Logger.LogEvent($"Appliance already linked to zone in different user site. Site Id: {_siteId}. Appliance Id: {verifyResult.DirectAppliance?.Id.Trim()}.");

                                var commonDialogAlreadyAddedToOtherSiteConfig = new CommonDialogConfig(LanguageResources.ApplianceAlreadyAdded, LanguageResources.ApplianceAlreadyAddedDifferentSiteDetail, "", nameof(ExecuteNextCommand));
                                commonDialogAlreadyAddedToOtherSiteConfig.Image = "gr_pop_hub";
                                var alreadyAddedToOtherSiteButtons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                                alreadyAddedToOtherSiteButtons.Add(
                                    new MobileControls.Model.ControlModels.DialogButton
                                    {
                                        ButtonText = LanguageResources.AddAnotherApplianceUppercase,
                                        ButtonAction = () =>
                                        {
                                            ApplianceId = string.Empty;
                                            Pin = string.Empty;

                                            return Task.CompletedTask;
                                        }
                                    });

                                commonDialogAlreadyAddedToOtherSiteConfig.Buttons = alreadyAddedToOtherSiteButtons;

                                var commonDialogAlreadyAddedToOtherSiteParam = new NavigationParameters()
                                {
                                    {
                                        "commonDialogConfig", commonDialogAlreadyAddedToOtherSiteConfig
                                    }
                                };

                                await NavigationService.NavigateAsync("CommonDialog", commonDialogAlreadyAddedToOtherSiteParam);
                                break;

                            case 4:

                                // Caches the same request as code 1, flagged
                                // TakeOwnershipFromCurrentPrimaryUser, and passes the site ID to
                                // AddApplianceTakeOwnership. Unlike code 1, this page stays in the
                                // navigation stack.
                                Logger.LogEvent($"Appliance already linked to another user.  Checking if user wants to take ownership. Site Id: {_siteId}. Appliance Id: {verifyResult.DirectAppliance?.Id.Trim()}.");

                                await BlobCache.InMemory.InsertObject("AddApplianceRequest", new AddApplianceRequest
                                {
                                    Id = verifyResult.DirectAppliance.Id,
                                    SecurityCode = verifyResult.DirectAppliance.SecurityCode,
                                    ProductModelName = verifyResult.DirectAppliance.ProductModelName,
                                    BLEIdentifier = verifyResult.DirectAppliance.BLEIdentifier,
                                    SiteId = _siteId,
                                    TakeOwnershipFromCurrentPrimaryUser = true
                                });

                                var takeOwnershipLoadFromCacheParam = new NavigationParameters()
                                {
                                    {
                                        "siteId", _siteId
                                    }
                                };

                                await NavigationService.NavigateAsync("AddApplianceTakeOwnership", takeOwnershipLoadFromCacheParam);
                                break;
                            default:


                                // Unknown result codes get the generic error dialog; the log then
                                // records the code that came back.
                                await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);

                                Logger.LogEvent($"Error verifying appliance: ID: {ApplianceId.Trim()}. Result from API {verifyResult.ResultCode}.");

                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the connectivity check, the API call or the dialog
                    // navigation goes to HandleError with the generic add-appliance error message.
                    HandleError(ex, nameof(ExecuteNextCommand), nameof(AddApplianceVerifyPageViewModel), _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Lets the user reopen the info cards at any time. Unlike OnNavigatedTo, it leaves the
        /// per-user preference untouched.
        /// </summary>
        async private void ExecuteShowInfocardsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the show info cards button. Site Id: {_siteId}.");

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                var param = new NavigationParameters()
                            {
                                { "cardsList",  InfoCardLists.AddZoneApplianceInfoCards }
                            };
                await NavigationService.NavigateAsync("InfoCardPage", param);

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

        /// <summary>
        /// Looks up the URL stored under the "AddApplianceQRHelp" key and opens it in the system
        /// browser; lookup or launch errors are logged.
        /// </summary>
        async Task ExecuteHelpLinkCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Launching AddApplianceQRHelp in browser. Site Id: {_siteId}.");

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                await Browser.OpenAsync(new Uri(await Constants.GetUrl("AddApplianceQRHelp")));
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

        /// <summary>
        /// Checks, and if needed requests, camera permission first, and opens ScanQRCodePage only
        /// when the result is Granted.
        /// </summary>
        async private void ExecuteScanBarcodeCommand(object obj)
        {
            Logger.LogEvent($"User has selected scan barcode button. Site Id: {_siteId}.");

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                PermissionStatus isCameraPermissionGranted = await PermissionsExtension.CheckAndRequestCameraPermission();

                if (isCameraPermissionGranted != PermissionStatus.Granted)
                {
                    Logger.LogEvent($"App does not have permission for Camera, asking user for permission. Site Id: {_siteId}.");


                    var commonDialogConfig = new CommonDialogConfig(LanguageResources.PermissionsRequiredTitle, LanguageResources.CameraPermissionsRequiredDetail, "", nameof(ExecuteScanBarcodeCommand));
                    var buttons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();

                    // Not Now carries no action. Settings opens the app's system settings page
                    // through IAppSettings so the user can grant camera access there.
                    buttons.Add(new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.NotNow });

                    buttons.Add(new MobileControls.Model.ControlModels.DialogButton
                    {
                        ButtonText = LanguageResources.Settings,
                        TextColor = Color.FromHex("#FF4D3A83"),
                        ButtonAction = () =>
                        {
                            DependencyService.Get<QuaraRia.Common.DependancyService.IAppSettings>().OpenAppSettings();
                            return Task.CompletedTask;
                        },
                        IsBold = true
                    });

                    commonDialogConfig.Buttons = buttons;
                    var param = new NavigationParameters()
                                {
                                    {
                                        "commonDialogConfig", commonDialogConfig
                                    }
                                };

                    INavigationParameters commonDialogParam = param;
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                else
                {
                    Logger.LogEvent($"App has permission for Camera granted, navigating to {nameof(ScanQRCodePageViewModel)}. Site Id: {_siteId}.");
                    await NavigationService.NavigateAsync("ScanQRCodePage");
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Expects "ID" or "ID,PIN", with each part trimmed. For example, " ab12cd , 9876 " gives
        /// ApplianceId "AB12CD" and Pin "9876". With no comma only the ID is set and Pin keeps its
        /// earlier value; any parts after the second are ignored.
        /// </summary>
        void ParseQRCode(string code)
        {
            Logger.LogEvent($"Parsing QR code - value scanned. Site Id: {_siteId}.");

            try
            {
                // A null code throws here. The catch logs it, and the ID, PIN and panel flags stay
                // unchanged.
                var values = code.Split(',').Select(sValue => sValue.Trim()).ToArray();

                this.ApplianceId = values[0];

                if (values.Length > 1)
                {
                    this.Pin = values[1];
                }

                // Shows the scanned view with the parsed values, hiding both the instructions and
                // manual entry.
                CodeScanned = true;
                ManualEntry = false;
                ShowInstructions = false;

                Logger.LogEvent($"Code parsed successfully. Appliance Id: {ApplianceId}. Site Id: {_siteId}.");

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion
    }
}
