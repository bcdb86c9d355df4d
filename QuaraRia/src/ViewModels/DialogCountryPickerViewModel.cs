/*
 * Backs a country picker dialog. Initialize records the mode the caller asked for. OnNavigatedTo
 * builds the country list from the platform's specific cultures, sorts it by display name and
 * preselects one entry. The OK command hands the selected item and the unchanged mode back to the
 * previous page. Preselection is tried in turn from a "selectedUserCountryName" parameter, a
 * "selectedUserCountry" parameter, the country name cached for the user, and then the device's
 * country code. Names are translated when the current language is not English, and the list is
 * rebuilt from .NET names alone if that pass fails.
 */
using Acr.UserDialogs;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Model;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Nager.Country.Translation;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogCountryPickerViewModel : BaseViewModel
    {
        #region --- Private Variables ---

        private ObservableCollection<CountryListItem> _listItems;
        private CountryListItem _selectedListItem;
        /// <summary>
        /// Set together with SelectedListItem below, so bindings by index and by item show the same
        /// entry.
        /// </summary>
        private int _selectedListItemIndex;

        /// <summary>
        /// Stays ManualPopup when the caller passes no "mode"; it is returned unchanged so the
        /// caller can tell which flow opened the picker.
        /// </summary>
        private ESelectCountryMode _mode = ESelectCountryMode.ManualPopup;

        #endregion --- Private Variables ---

        #region --- Constructor ---

        /// <summary>
        /// Initializes new instance of the <see cref="DialogCountryPickerViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">navigation service</param>
        public DialogCountryPickerViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            OKCommand = new Command(ExecuteOkCommand);
        }

        #endregion --- Constructor ---

        #region --- Public properties ---

        public ICommand OKCommand { get; set; }

        public ObservableCollection<CountryListItem> ListItems
        {
            get => _listItems;
            set => SetProperty(ref _listItems, value);
        }


        public CountryListItem SelectedListItem
        {
            get => _selectedListItem;
            set => SetProperty(ref _selectedListItem, value);
        }

        public int SelectedListItemIndex
        {
            get => _selectedListItemIndex;
            set => SetProperty(ref _selectedListItemIndex, value);
        }


        #endregion --- Public properties ---

        #region --- Public methods ---

        /// <summary>
        /// A "mode" value of the wrong type throws inside the try, is logged, and the default mode
        /// is kept.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                if (parameters.ContainsKey("mode"))
                {
                    _mode = parameters.GetValue<ESelectCountryMode>("mode");
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The list and preselection are rebuilt on each navigation to this page, from whatever
        /// parameters arrive with it.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                var countryList = new List<CountryListItem>();

                try
                {
                    // The translation provider is only consulted for non-English cultures;
                    // ILocalize supplies the app's current culture.
                    var translationProvider = new TranslationProvider();
                    var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();


                    // Each specific culture is mapped to a RegionInfo, and Distinct drops
                    // RegionInfo values that compare equal.
                    foreach (var ri in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures).Select(ci => new RegionInfo(ci.Name)).Distinct())
                    {
                        var translatedName = ri.DisplayName;
                        try
                        {
                            // English keeps the .NET display name; other languages look up a
                            // translation by the three-letter region code, and a failed lookup for
                            // one country is swallowed so that country keeps its .NET name.
                            if (culture.TwoLetterISOLanguageName != "en")
                            {
                                translatedName = translationProvider.GetCountryTranslatedName(ri.ThreeLetterISORegionName, culture);
                            }
                        }
                        catch { }

                        // Name holds the English name used for preselection matching and logging,
                        // DisplayName the shown and sorted text, and Code the region name compared
                        // with the device country.
                        countryList.Add(new CountryListItem()
                        {
                            Name = ri.EnglishName,
                            DisplayName = translatedName ?? ri.DisplayName ?? ri.EnglishName,
                            Code = ri.Name
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the translated pass discards the partial list and rebuilds it
                    // from .NET names; this pass skips Distinct but leaves out entries with an
                    // empty display name.
                    Logger.LogEvent("Could not get translated country list - falling back to .net english names. " + ex.Message);

                    countryList.Clear();

                    foreach (var ri in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures).Select(ci => new RegionInfo(ci.Name)))
                    {
                        if (!string.IsNullOrEmpty(ri.DisplayName))
                        {
                            countryList.Add(new CountryListItem()
                            {
                                Name = ri.EnglishName,
                                DisplayName = ri.DisplayName,
                                Code = ri.Name
                            });
                        }
                    }
                }
                
                // Sorted by the shown name, so the order follows the user's language rather than
                // the English names.
                ListItems = new ObservableCollection<CountryListItem>(countryList.OrderBy(x => x.DisplayName));
                // The cached country is read before the branches and is only used when neither
                // selection parameter is present.
                var currentCountryInCache = await Common.Utils.Authentication.GetUserCountryFromCache();

                // In every branch, the selection is set only when a matching item exists;
                // otherwise SelectedListItem stays null and the index keeps its earlier value.
                if (parameters.ContainsKey("selectedUserCountryName"))
                {
                    string name = parameters.GetValue<string>("selectedUserCountryName");

                    var selectedListItem = ListItems.FirstOrDefault(x => x.Name == name);
                    if (selectedListItem != null)
                    {
                        SelectedListItem = selectedListItem;
                        // IndexOf on the sorted collection gives the position the picker shows for
                        // the item.
                        SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                    }
                }
                else if (parameters.ContainsKey("selectedUserCountry"))
                {
                    var currentCountry = parameters.GetValue<CountryListItem>("selectedUserCountry");

                    var selectedListItem = ListItems.FirstOrDefault(x => x.Name == currentCountry.Name);
                    if (selectedListItem != null)
                    {
                        SelectedListItem = selectedListItem;
                        SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                    }
                }
                else if (!string.IsNullOrEmpty(currentCountryInCache.Name))
                {
                    try
                    {
                        var selectedListItem = ListItems.FirstOrDefault(x => x.Name == currentCountryInCache.Name);
                        if (selectedListItem != null)
                        {
                            SelectedListItem = selectedListItem;
                            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                        }
                    }
                    catch (Exception ble)
                    {
                        Logger.LogException(ble, "OnNavigatedTo", typeof(DialogCountryPickerViewModel).ToString());
                    }
                }
                else
                {
                    try
                    {
                        // The last fallback matches the device's country against Code rather than
                        // Name.
                        string currentCountry = DependencyService.Get<ILocalize>().GetCountry();

                        var selectedListItem = ListItems.FirstOrDefault(x => x.Code == currentCountry);
                        if (selectedListItem != null)
                        {
                            SelectedListItem = selectedListItem;
                            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "OnNavigatedTo", typeof(DialogCountryPickerViewModel).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion

        #region --- Private Helpers ---

        /// <summary>
        /// Execute user pressing OK.
        /// </summary>
        /// <param name="obj">object</param>
        private async void ExecuteOkCommand(object obj)
        {
            // CanNavigate blocks repeat taps while going back and is restored in finally whether
            // or not navigation succeeds.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var navigationParams = new NavigationParameters();
                    // The mode is returned beside the selection so the receiving page can route
                    // the result.
                    navigationParams.Add("mode", _mode);
                    navigationParams.Add("selectedUserCountry", SelectedListItem);

                    Logger.LogEvent("Item selected. Selected Picker Item: " + SelectedListItem.Name + ".");
                    await NavigationService.GoBackAsync(navigationParams);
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

        #endregion
    }
}
