/*
 * Lets the user edit their first name, last name and country, then saves them to the server and
 * the local cache. Initialize loads the cached user and country and keeps them as a baseline. The
 * country picker is opened with the current country, and a chosen country comes back through
 * OnNavigatedTo, which also decides whether the new country requires signing in again.
 * BackToSettingsPage compares the edited values with the baseline and, when they differ, asks
 * whether to discard or save. SaveProfileSettings validates, calls the API, updates the cache and
 * then either signs the user out or goes back. All three commands check and clear the shared
 * CanNavigate flag, so a tap is ignored while another command is still running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class EditProfilePageViewModel : BaseViewModel
    {
        #region Variables

        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly DialogMessages _dialogMessages;
        private CountryListItem _country;
        /// <summary>
        /// Country read from the cache in Initialize. It is the baseline for the unsaved-change
        /// check and for deciding, in OnNavigatedTo, whether the newly chosen country changes the
        /// login type.
        /// </summary>
        private CountryListItem _originalUserCountry;
        /// <summary>
        /// Clone of the cached user taken in Initialize; BackToSettingsPage compares marketing
        /// consent, first name and last name against it.
        /// </summary>
        private User _origionalUserDetails;
        private string _signInAgainText = string.Empty;
        private User _userDetails;
        /// <summary>
        /// Set by OnNavigatedTo when a country is chosen and read by SaveProfileSettings, which
        /// signs the user out instead of going back when it is true.
        /// </summary>
        private bool _userNeedsToLoginAgain = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates an instance of the EditProfilePageViewModel. Pass in services using DI, initialise variables and commands.
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="apiService"></param>
        /// <param name="dialogMessages"></param>
        /// <param name="authenticationService"></param>
        public EditProfilePageViewModel(INavigationService navigationService,
         IAPIService apiService,
         DialogMessages dialogMessages,
         IAuthenticationService authenticationService) : base(navigationService)
        {
            _apiService = apiService;
            _authenticationService = authenticationService;
            _dialogMessages = dialogMessages;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            // SaveProfileSettings returns a Task, so it is wrapped in an async lambda; the command
            // parameter is not passed on.
            SaveProfileSettingsCommand = new Command(async () => { await SaveProfileSettings(null); });
            ChangeCountryCommand = new Command(ExecuteChangeCountryCommand);
        }

        #endregion

        #region Command Properties

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand SaveProfileSettingsCommand { get; set; }
        public ICommand ChangeCountryCommand { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// A model to contain all of the user's details.
        /// </summary>
        public User UserDetails
        {
            get => _userDetails;
            set => SetProperty(ref _userDetails, value);
        }

        /// <summary>
        /// A country object to contain the selected country
        /// </summary>
        public CountryListItem Country
        {
            get => _country;
            set
            {
                SetProperty(ref _country, value);
                // CountryToDisplay is computed from Country and has no setter, so its change
                // notification has to be raised here each time Country is set.
                RaisePropertyChanged(nameof(CountryToDisplay));
            }
        }

        /// <summary>
        /// The string to contain the country to display for the list item
        /// </summary>
        public string CountryToDisplay => Country != null && !string.IsNullOrEmpty(Country.DisplayName)
             ? Country.DisplayName
             : LanguageResources.PleaseSelect;


        /// <summary>
        /// Bound flag telling the view that saving will end the session; SignInAgainText holds the
        /// matching message, or is empty when no new sign-in is needed.
        /// </summary>
        public bool UserNeedsToLoginAgain
        {
            get => _userNeedsToLoginAgain;
            set => SetProperty(ref _userNeedsToLoginAgain, value);
        }

        public string SignInAgainText
        {
            get => _signInAgainText;
            set => SetProperty(ref _signInAgainText, value);
        }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Used to set up the view model and data based on some passed in parameters.
        /// </summary>
        /// <param name="parameters"></param>

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // The key is the same one ExecuteChangeCountryCommand sends to the picker; a
                // navigation that carries no such key leaves the country and the sign-in flag
                // unchanged.
                if (parameters.ContainsKey("selectedUserCountry"))
                {
                    var selectedUserCountry = parameters.GetValue<CountryListItem>("selectedUserCountry");

                    // A selection whose DisplayName is null is ignored, so Country keeps its
                    // previous value and the flag is not recomputed.
                    if (selectedUserCountry.DisplayName != null)
                    {
                        Country = selectedUserCountry;

                        // If the user has entered a different country to what they have logged in with
                        if (!string.IsNullOrEmpty(_originalUserCountry?.Name))
                        {
                            // Only membership of the social-only list matters. Example: an
                            // original country in the list and a chosen one outside it, or the
                            // reverse, sets the flag; two countries both in the list, or both
                            // outside it, clear the flag even though the countries differ.
                            var userIsSocialOnly = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(_originalUserCountry.Name);
                            var countryIsSocialOnly = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(selectedUserCountry.Name);

                            if (userIsSocialOnly != countryIsSocialOnly)
                            {
                                UserNeedsToLoginAgain = true;
                                SignInAgainText = string.Format(LanguageResources.ChangingYourCountryRequiresYouToSignInAgain, _originalUserCountry.DisplayName, selectedUserCountry.DisplayName);
                            }
                            else
                            {
                                UserNeedsToLoginAgain = false;
                                SignInAgainText = string.Empty;
                            }
                        }
                        else if (Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(selectedUserCountry.Name))
                        {
                            // With no known original country, choosing a country from the
                            // social-only list still requires signing in again, and the message
                            // names only the new country.
                            UserNeedsToLoginAgain = true;
                            SignInAgainText = string.Format(LanguageResources.ChangingYourCountryRequiresYouToSignInAgain1, selectedUserCountry.DisplayName);
                        }
                        else
                        {
                            UserNeedsToLoginAgain = false;
                            SignInAgainText = string.Empty;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are only logged; any properties set before the exception keep their new
                // values.
                Logger.LogException(exc);
            }
        }

        /// <summary>
        /// Prism's Initialize returns void, so this is async void: the properties are filled in
        /// only after the cache reads complete, and any exception is logged rather than thrown to
        /// the caller.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                UserDetails = await Authentication.GetUserFromCache();
                // The baseline has to be taken before the user can edit anything, because it is
                // the reference for the unsaved-changes check.
                _origionalUserDetails = UserDetails.Clone();

                var currentCountry = await Authentication.GetUserCountryFromCache();
                _originalUserCountry = currentCountry;
                // Setting Country also raises CountryToDisplay, so the view shows the cached
                // country name, or the please-select text when there is none.
                Country = currentCountry;
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
        }

        #endregion

        #region Private Methods

        private async void ExecuteChangeCountryCommand(object obj)
        {
            // CanNavigate is cleared while the picker opens and restored in finally, so repeated
            // taps open only one picker.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("User has pressed the change country button.");

                    NavigationParameters param = null;

                    // When no country is set, the picker is opened with null parameters instead of
                    // a preselected country.
                    if (Country != null)
                    {
                        param = new NavigationParameters();
                        param.Add("selectedUserCountry", Country);
                    }

                    await NavigationService.NavigateAsync("DialogCountryPicker", param);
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

        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Four values are compared with the baseline. Null-conditional access makes
                    // two nulls count as equal, so if neither user nor country was ever loaded the
                    // page goes straight back. Example: changing only the first name from "Ann" to
                    // "Anna" makes the test true and opens the dialog.
                    if (_origionalUserDetails?.AgreedToMarketing != UserDetails?.AgreedToMarketing ||
                        _originalUserCountry?.DisplayName != Country?.DisplayName ||
                        _origionalUserDetails?.FirstName != UserDetails?.FirstName ||
                        _origionalUserDetails?.LastName != UserDetails?.LastName)
                    {
                        Logger.LogEvent("User has pressed the back to settings button but has unsaved changes.");

                        var config = new CommonDialogConfig(LanguageResources.UnsavedChanges,
                            LanguageResources.UnsavedChangesDetail, "", "BackToSettingsPage");

                        // Discard goes back without saving. Save calls SaveProfileSettings, which
                        // applies its own validation and CanNavigate check at the moment the
                        // button is pressed.
                        var configButtons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    Logger.LogEvent(
                                        "Navigating back from EditProfilePageViewModel.");
                                    await NavigationService.GoBackAsync();
                                }
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.SaveChanges,
                                ButtonAction = async () => { await SaveProfileSettings(null); }
                            }
                        };

                        config.Buttons = configButtons;

                        // The dialog page receives its title, text and buttons through the
                        // "commonDialogConfig" parameter.
                        var commonDialogParamApplianceId =
                            new NavigationParameters {{"commonDialogConfig", config}};

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                    }
                    else
                    {
                        Logger.LogEvent("User has pressed the back to settings button. Navigating back from EditProfilePageViewModel.");

                        await NavigationService.GoBackAsync();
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
        /// Each stage gates the next: invalid names or country are only logged, and without
        /// internet access the method returns before any request is made. An exception from the API
        /// or the cache writes is logged and reported through the edit-profile error dialog.
        /// </summary>
        private async Task SaveProfileSettings(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // All three validations must pass; && short-circuits, so the later checks are
                    // skipped after the first failure.
                    if (UserDetails.ValidateProperty(nameof(UserDetails.FirstName)) &&
                        UserDetails.ValidateProperty(nameof(UserDetails.LastName)) &&
                        Country.ValidateProperty(nameof(Country.Name)))
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            return;
                        }

                        // Disposing the loading indicator at the end of the using block hides it
                        // on every exit path: normal completion, the sign-out return, or an
                        // exception caught below.
                        using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                        {
                            // Backslashes are stripped only from the names sent to the API; for
                            // example, "O\Neill" is sent as "ONeill". The country is sent by Name
                            // rather than DisplayName, and AgreedToBeContacted is sent as null.
                            var request = new EditProfileRequest
                            {
                                FirstName = UserDetails.FirstName.Replace("\\", string.Empty),
                                LastName = UserDetails.LastName.Replace("\\", string.Empty),
                                Country = Country.Name,
                                AgreedToBeContacted = null
                            };

                            Logger.LogEvent($"Calling API to update user details. First Name: {request.FirstName}. Last Name: {request.LastName}. Country: {request.Country}. Agreed to Marketing: {request.AgreedToBeContacted}.");

                            // The cache is written only after EditProfile completes, so a failed
                            // API call leaves the cached user and country as they were.
                            await _apiService.EditProfile(request);

                            Logger.LogEvent($"User Details updated OK. Updating cache.");

                            await Authentication.UpdateUserInCache(UserDetails);
                            await Authentication.UpdateUserCountryInCache(Country);

                            Logger.LogEvent("Local storage updated successfully.");

                            try
                            {
                                // When the chosen country changed the login type, the user is
                                // signed out instead of navigating back.
                                if (UserNeedsToLoginAgain)
                                {
                                    await (Application.Current as App).SignOutUser();
                                    return;
                                }
                            }
                            catch
                            {
                            }

                            Logger.LogEvent("Navigating back from EditProfilePageViewModel.");

                            await NavigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        Logger.LogEvent($"Invalid user details entered. First Name: {UserDetails?.FirstName}. Last Name: {UserDetails?.LastName}. Country: {UserDetails?.Country}.");
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);

                    await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredEditingProfile,
                        false);
                }
                finally
                {
                    // Restored here on every path, including the early returns inside the try.
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
