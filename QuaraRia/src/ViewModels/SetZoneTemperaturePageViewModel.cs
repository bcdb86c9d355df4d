/*
 * Drives a page where the user picks a comfort or eco temperature for one heating zone and saves
 * it. Navigation parameters supply the zone and the mode: Initialize fills the labels and selects
 * the zone's current value in a 7 to 30 list, and OnNavigatedTo reselects it on later visits using
 * the zone kept from Initialize. Picker commands recolour the background and announce the chosen
 * value to screen readers. Saving sends the value to the API, patches the site's cached zone list
 * and goes back with the updated zone. The CanNavigate flag is shared by the help, save and back
 * commands, so a second tap is ignored while one of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using Prism.Navigation;
using QuaraRia.Common.DependancyService;
using MobileControls.Common.Utils;
using QuaraRia.Common;

namespace QuaraRia.ViewModels
{
    public class SetZoneTemperaturePageViewModel : BaseViewModel
    {

        /// <summary>
        /// All three background colours start with the same value until
        /// UpdateBackgroundColourBasedOnTempIndex replaces them.
        /// </summary>
        Color _backgroundColor = Color.FromHex("#FF2F3F51");
        Color _endColor = Color.FromHex("#FF2F3F51");
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        string _detailedMessage;
        string _modeIcon;
        string _modeName;
        string _pageSubtitle;
        Color _startColor = Color.FromHex("#FF2F3F51");
        /// <summary>
        /// Position in _temperatureList, not a temperature: saving reads
        /// TemperatureList[_selectedTemperatureIndex], so index 14 saves 21.
        /// </summary>
        int _selectedTemperatureIndex;
        short _selectedTemperatureValue;
        DirectZone _selectedZone;
        string _title;
        List<int> _temperatureList = new List<int>();
        /// <summary>
        /// Chosen once from the navigation parameters. It decides which setting is shown and
        /// cached, which API call is made and which help page opens.
        /// </summary>
        UpdateTemperatureMode _updateTemperatureMode;

        public SetZoneTemperaturePageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            BackCommand = new Command(ExecuteBackCommand);
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            SpeakTemperatureCommand = new Command(ExecuteSpeakTemperatureCommand);
            SetTemperatureCommand = new Command(ExecuteSetTemperatureCommand);
            // Command takes a plain action, so the Task-returning help method is awaited inside an
            // async lambda; its parameter is unused.
            HelpLinkCommand = new Command(async () => { await ExecuteHelpLinkCommand(null); });

            //Fill list of available temperatures
            for (int i = 7; i <= 30; i++)
            {
                // Adds 24 entries, 7 through 30, so the index of a value is value minus 7 (7 is
                // index 0, 30 is index 23).
                _temperatureList.Add(i);
            }
        }
        public ICommand TemperatureChangedCommand { get; set; }
        public ICommand SpeakTemperatureCommand { get; set; }
        public ICommand HelpLinkCommand { get; set; }
        public ICommand SetTemperatureCommand { get; set; }

        public DirectZone SelectedZone
        {
            get { return _selectedZone; }
            set { SetProperty(ref _selectedZone, value); }
        }

        public int SelectedTemperatureIndex
        {
            get { return _selectedTemperatureIndex; }
            set { SetProperty(ref _selectedTemperatureIndex, value); }
        }

        /// <summary>
        /// Only used to find the matching index; the value actually saved comes from
        /// SelectedTemperatureIndex.
        /// </summary>
        public short SelectedTemperatureValue
        {
            get { return _selectedTemperatureValue; }
            set { SetProperty(ref _selectedTemperatureValue, value); }
        }

        public ICommand BackCommand { get; set; }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetProperty(ref _backgroundColor, value); }
        }

        public Color StartColor
        {
            get { return _startColor; }
            set { SetProperty(ref _startColor, value); }
        }

        public Color EndColor
        {
            get { return _endColor; }
            set { SetProperty(ref _endColor, value); }
        }

        public List<int> TemperatureList
        {
            get { return _temperatureList; }
            set { SetProperty(ref _temperatureList, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string ModeIcon
        {
            get { return _modeIcon; }
            set { SetProperty(ref _modeIcon, value); }
        }

        public string ModeName
        {
            get { return _modeName; }
            set { SetProperty(ref _modeName, value); }
        }

        public string DetailedMessage
        {
            get { return _detailedMessage; }
            set { SetProperty(ref _detailedMessage, value); }
        }

        public string PageSubtitle
        {
            get { return _pageSubtitle; }
            set { SetProperty(ref _pageSubtitle, value); }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Without a "selectedZone" parameter nothing is set and the page keeps its default
                // labels, index 0 and starting colours.
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    _updateTemperatureMode = parameters.GetValue<UpdateTemperatureMode>("updateTemperatureMode");

                    // A mode other than Comfort or Eco matches no case, so the labels stay empty
                    // and SelectedTemperatureValue keeps its previous value.
                    switch (_updateTemperatureMode)
                    {
                        case UpdateTemperatureMode.Comfort:
                            Title = LanguageResources.ComfortTemperature;
                            ModeIcon = "ic_small_comfort";
                            ModeName = LanguageResources.comfort;
                            DetailedMessage = LanguageResources.ComfortTemperatureHelp;
                            PageSubtitle = LanguageResources.SelectTheComfortTemperature;
                            // FirstOrDefault returns the stored temperature when it is in the
                            // list, otherwise 0; for example a stored 35 gives 0, which the clamp
                            // below turns into index 0 (7 degrees). A null DirectZoneSetting
                            // throws here and is only logged.
                            SelectedTemperatureValue = (short)TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.ComfortTemp);
                            break;
                        case UpdateTemperatureMode.Eco:
                            Title = LanguageResources.EcoTemperature;
                            ModeIcon = "ic_small_eco";
                            ModeName = LanguageResources.eco;
                            DetailedMessage = LanguageResources.EcoTemperatureHelp;
                            PageSubtitle = LanguageResources.SelectTheEcoTemperature;
                            SelectedTemperatureValue = (short)TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.EcoTemp);
                            break;
                    }

                    // The index must be set before the colour update, which reads it.
                    SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);
                    UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", $"{nameof(SetZoneTemperaturePageViewModel)}");
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // SelectedZone is not read from the parameters here; the values come from the zone
                // kept by Initialize, and the background colour is left as it was.
                if (parameters.ContainsKey("selectedZone"))
                {
                    _updateTemperatureMode = parameters.GetValue<UpdateTemperatureMode>("updateTemperatureMode");
                    switch (_updateTemperatureMode)
                    {
                        case UpdateTemperatureMode.Comfort:
                            SelectedTemperatureValue = (short)TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.ComfortTemp);
                            break;
                        case UpdateTemperatureMode.Eco:
                            SelectedTemperatureValue = (short)TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.EcoTemp);
                            break;
                    }
                    SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", $"{nameof(SetZoneTemperaturePageViewModel)}");
            }
        }

        private async Task ExecuteHelpLinkCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Zone Id: {this.SelectedZone?.Id}. Site Id: {this.SelectedZone?.SiteId}.", "ExecuteHelpLinkCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");

            // The flag is cleared before the await and restored in finally, so a failed browser
            // launch cannot leave the commands blocked.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Every mode other than Eco, including an unknown one, opens the comfort help
                    // page.
                    if (_updateTemperatureMode == UpdateTemperatureMode.Eco)
                    {
                        Logger.LogEvent("Launching SetEcoTempHelp in browser.", "ExecuteHelpLinkCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                        // GetUrl is awaited to get the address string for the key before the Uri
                        // is built; a malformed address throws and is only logged.
                        await Browser.OpenAsync(new Uri(await Constants.GetUrl("SetEcoTempHelp")));
                    }
                    else
                    {
                        Logger.LogEvent("Launching SetComfortTempHelp in browser.", "ExecuteHelpLinkCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                        await Browser.OpenAsync(new Uri(await Constants.GetUrl("SetComfortTempHelp")));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteHelpLinkCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteSetTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the set temperature button. Zone Id: {this.SelectedZone?.Id}. Site Id: {this.SelectedZone?.SiteId}.", "ExecuteSetTemperatureCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // An index outside 0 to 23 throws here, which goes to HandleError before any
                    // API call.
                    int newTemperature = TemperatureList[SelectedTemperatureIndex];
                    // Without internet access nothing is sent, no message is shown and the page
                    // stays open.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Disposing the loading dialog at the end of the using block closes it,
                        // which happens after the back navigation below has been awaited.
                        using (IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Saving))
                        {
                            if (_updateTemperatureMode == UpdateTemperatureMode.Eco)
                            {
                                Logger.LogEvent($"Calling API to update zone eco temperature. Mode: {_updateTemperatureMode}. Zone Id: {this.SelectedZone?.Id}. Site Id: {this.SelectedZone?.SiteId}. New Temperature: {newTemperature}.", "ExecuteSetTemperatureCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                                // The int from the list is narrowed to short for the request;
                                // values 7 to 30 always fit.
                                await _apiService.UpdateZoneEcoTemperature(new UpdateZoneTempRequest() { SiteId = SelectedZone.SiteId, ZoneId = SelectedZone.Id, NewTemperature = (short)newTemperature });
                            }
                            else
                            {
                                Logger.LogEvent($"Calling API to update zone comfort temperature. Mode: {_updateTemperatureMode}. Zone Id: {this.SelectedZone?.Id}. Site Id: {this.SelectedZone?.SiteId}. New Temperature: {newTemperature}.", "ExecuteSetTemperatureCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                                await _apiService.UpdateZoneComfortTemperature(new UpdateZoneTempRequest() { SiteId = SelectedZone.SiteId, ZoneId = SelectedZone.Id, NewTemperature = (short)newTemperature });
                            }

                            Logger.LogEvent("Successfully returned from API.  Updating cache.", "ExecuteSetTemperatureCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                            //Update local storage
                            List<DirectZone> directZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}")
                                .Catch(Observable.Return(new List<DirectZone>()));

                            // Any error reading the cache key "Zones" plus the site id is turned
                            // into an empty list, so a missing entry yields no matching zone
                            // instead of an exception.
                            if (directZones != null)
                            {
                                DirectZone zoneToUpdate = directZones.FirstOrDefault(x => x.Id == SelectedZone.Id);
                                // When the zone is not in the cache, nothing is written back and
                                // the back navigation still passes a null "selectedZone".
                                if (zoneToUpdate != null)
                                {
                                    // A zone without settings is still written back unchanged;
                                    // only the field for the current mode is patched.
                                    if (zoneToUpdate.DirectZoneSetting != null)
                                    {
                                        if (_updateTemperatureMode == UpdateTemperatureMode.Eco)
                                        {
                                            zoneToUpdate.DirectZoneSetting.EcoTemp = (short)newTemperature;
                                        }
                                        else if (_updateTemperatureMode == UpdateTemperatureMode.Comfort)
                                        {
                                            zoneToUpdate.DirectZoneSetting.ComfortTemp = (short)newTemperature;
                                        }
                                    }

                                    // The whole list is stored again under the same key, replacing
                                    // the cached entry for the site.
                                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", directZones);
                                    Logger.LogEvent($"Local storage updated successfully. Mode: {_updateTemperatureMode}. Zone Id: {this.SelectedZone?.Id}. Site Id: {this.SelectedZone?.SiteId}. New Temperature: {newTemperature}.", "ExecuteSetTemperatureCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                                }

                                NavigationParameters parameters = new NavigationParameters();
                                // The previous page receives the patched cached zone object, not
                                // SelectedZone, so it sees the new temperature.
                                parameters.Add("selectedZone", zoneToUpdate);
                                await NavigationService.GoBackAsync(parameters);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the index lookup, the API, the cache or navigation all end
                    // here with the change-temperature error message for the site.
                    HandleError(ex, "ExecuteSetTemperatureCommand", $"{nameof(SetZoneTemperaturePageViewModel)}",
                                _dialogMessages.ChangeTemperatureError, SelectedZone.SiteId);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteSpeakTemperatureCommand(object obj)
        {
            try
            {
                // The picker passes the index, not the temperature; a non-int parameter or an
                // index outside 0 to 23 throws and is only logged.
                string tempString = TemperatureList[(int)obj].ToString();
                string accessibilityText = $"{tempString} {ScreenReaderLanguageResources.Selected}";
                // The text is handed to the platform's screen reader through the dependency
                // service.
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(accessibilityText);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteSpeakTemperatureCommand", $"{nameof(ZoneOverviewPageViewModel)}");

            }
        }

        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Zone Id: {this.SelectedZone?.Id}. Site Id: {this.SelectedZone?.SiteId}. Navigating back from {nameof(SetZoneTemperaturePageViewModel)}.", "ExecuteBackCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // No parameters are passed back, so the previous page gets no updated zone
                    // from this path.
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {
                //Update background colours
                int tempIndex = (int)obj;
                // The command parameter is the picker index; a non-int value makes the cast throw,
                // which is logged and leaves the colours unchanged.
                UpdateBackgroundColourBasedOnTempIndex(tempIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteTemperatureChangedCommand", $"{nameof(SetZoneTemperaturePageViewModel)}");
            }
        }

        private void SetTempIndexBasedOnSelectedTempValue(short value)
        {
            // Clamps to the list bounds: 5 gives IndexOf(7) = 0, 31 gives IndexOf(30) = 23, and 21
            // gives IndexOf(21) = 14.
            if (value < 7)
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(7);
            }
            else if (value > 30)
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(30);
            }
            else
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(value);
            }
        }

        private void UpdateBackgroundColourBasedOnTempIndex(int tempIndex)
        {
            // The gradient ends are reset to the same fixed pair on every call; only
            // BackgroundColor follows the temperature.
            StartColor = Color.FromHex("#FF2D0861");
            EndColor = Color.FromHex("#102D0861");

            // An index past the end of the colour list, such as 23 on a shorter list, is held at
            // the last colour; a negative index is not clamped and throws to the caller, which
            // logs it.
            if (tempIndex >= Constants.TemperatureColourList.Count)
                tempIndex = Constants.TemperatureColourList.Count - 1;

            BackgroundColor = Color.FromHex(Constants.TemperatureColourList[tempIndex]);
        }
    }
}
