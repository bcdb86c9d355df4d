/*
 * Drives the take-ownership step of the add-appliance flow for one site, whose id Initialize keeps
 * for logging. Take ownership moves on to AddApplianceName with loadFromCache set and leaves the
 * cached AddApplianceRequest in place. Close does not leave at once: it opens the CommonDialog
 * page with No and Yes buttons, and Yes clears every cached AddApplianceRequest and returns to the
 * navigation root. OnNavigatedTo offers the same clear-and-return path when a DialogMessage comes
 * back whose title matches the ConfirmCancel message and whose result is "Button2". The commands
 * are gated by CanNavigate, which is cleared while navigation runs and reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class AddApplianceTakeOwnershipViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the ConfirmCancel title that OnNavigatedTo compares against to recognise its
        /// own dialog's result.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        private Guid _siteId;

        public AddApplianceTakeOwnershipViewModel(INavigationService navigationService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);

            TakeOwnershipCommand = new Command(ExecuteTakeOwnershipCommand);
        }

        public ICommand CloseCommand { get; set; }

        public ICommand TakeOwnershipCommand { get; set; }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.ContainsKey("message"))
            {
                DialogMessage result = parameters.GetValue<DialogMessage>("message");

                // Messages with any other title are ignored, as are results other than the two
                // listed below.
                if (result.Title == _dialogMessages.ConfirmCancel.Title)
                {
                    switch (result.Result)
                    {
                        // "Button1" keeps the user on this page.
                        case "Button1":
                            break;

                        case "Button2":
                            {
                                // This path does not check CanNavigate first; it only clears the
                                // flag while the cache and navigation work run.
                                CanNavigate = false;

                                try
                                {
                                    // Clears all cached AddApplianceRequest objects, not just the
                                    // one keyed by type name, so none of the abandoned request
                                    // survives.
                                    await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                    Logger.LogEvent($"Navigating back to root from AddApplianceTakeOwnershipViewModel.");

                                    await NavigationService.GoBackToRootAsync();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }

                                break;
                            }
                    }
                }
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The title and message come from the localized resources, so the prompt
                    // follows the app language.
                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "", "ExecuteCloseCommand");

                    List<DialogButton> configButtons = new List<DialogButton>();

                    // The No button carries no ButtonAction, so choosing it runs nothing from this
                    // view model.
                    configButtons.Add(new DialogButton
                    {
                        ButtonText = LanguageResources.NoUppercase
                    });

                    configButtons.Add(new DialogButton
                    {
                        ButtonText = LanguageResources.YesUppercase,
                        ButtonAction = async () =>
                        {
                            try
                            {
                                CanNavigate = false;

                                await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                Logger.LogEvent($"Navigating back to root from AddApplianceTakeOwnershipViewModel.");

                                await NavigationService.GoBackToRootAsync();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });

                    config.Buttons = configButtons;

                    // The whole dialog setup, including the Yes action closure, is handed to the
                    // CommonDialog page under "commonDialogConfig".
                    NavigationParameters navParam = new NavigationParameters { { "commonDialogConfig", config } };

                    await NavigationService.NavigateAsync("CommonDialog", navParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Runs once NavigateAsync returns, so the flag does not stay false while the
                    // dialog waits for a choice.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteTakeOwnershipCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the take ownership button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Unlike the cancel paths, nothing is invalidated here, so the request built
                    // so far stays in the in-memory cache when AddApplianceName opens with
                    // loadFromCache set to true.
                    NavigationParameters loadFromCacheParam = new NavigationParameters { { "loadFromCache", true } };

                    await NavigationService.NavigateAsync("AddApplianceName", loadFromCacheParam);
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
    }
}
