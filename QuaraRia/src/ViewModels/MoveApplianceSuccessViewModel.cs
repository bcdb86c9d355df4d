/*
 * Drives the confirmation screen shown after appliances are moved or a zone is deleted. Initialize
 * reads the page mode and zone name from the navigation parameters. It then picks a localized
 * title and a detail message, with the zone name formatted into the message. The mode is kept in a
 * field because CloseCommand later uses it to choose between returning to the navigation root and
 * going back one page with a refresh flag.
 */
using System;
using System.Windows.Input;
using QuaraRia.Common.Constants;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class MoveApplianceSuccessViewModel : BaseViewModel
    {
        string _detailedMessage;
        MoveApplianceSuccessPageType _mode;
        string _title;
        string _zoneName;
        Guid _siteId;
        public MoveApplianceSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        public ICommand CloseCommand { get; set; }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string DetailedMessage { get => _detailedMessage; set => SetProperty(ref _detailedMessage, value); }
        /// <summary>
        /// Initialize has to run before CloseCommand is used, because the _mode it sets decides
        /// where closing goes. If the mode key is absent or the mode is not one of the listed
        /// cases, Title and DetailedMessage stay unset.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // The image preload has its own try, so a failure there is logged and the title
                // and message below are still set.
                try
                {
                    FFImageLoading.ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "Error preloading images");
                }
                
                if (parameters.ContainsKey("moveApplianceSuccessMode"))
                {
                    _mode = parameters.GetValue<MoveApplianceSuccessPageType>("moveApplianceSuccessMode");
                    _zoneName = parameters.GetValue<string>("zoneName");
                    switch (_mode)
                    {
                        case MoveApplianceSuccessPageType.SingleAppliance:
                            Title = LanguageResources.ProductMovedUppercase;
                            DetailedMessage = string.Format(LanguageResources.ProductMovedDetail, _zoneName);

                            break;
                        case MoveApplianceSuccessPageType.MultipleAppliances:
                            Title = LanguageResources.ProductsMovedUppercase;
                            DetailedMessage = string.Format(LanguageResources.ProductsMovedDetail, _zoneName);
                            break;
                        // Only this mode reads siteId from the parameters; the other modes leave
                        // _siteId at its default.
                        case MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved:
                            _siteId = parameters.GetValue<Guid>("siteId");
                            Title = LanguageResources.ZoneDeletedUppercase;
                            DetailedMessage = string.Format(LanguageResources.ZoneDeletedAndProductsMoved, _zoneName);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        async void ExecuteCloseCommand(object obj)
        {
            // CanNavigate is cleared while the navigation is awaited and restored in finally.
            // Repeated taps during that time are ignored, and a thrown navigation error cannot
            // leave the close button permanently disabled.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // After a zone deletion the page behind this one shows a zone that no longer
                    // exists, so the stack is unwound to the root instead of going back one page.
                    if (_mode == MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved)
                    {
                        Logger.LogEvent("Navigating back to root from MoveApplianceSuccessViewModel.");
                        await NavigationService.GoBackToRootAsync();
                    }
                    else
                    {
                        // refreshAppliances set to true is handed to the page being returned to,
                        // telling it that its appliance list has changed because of the move.
                        var param = new NavigationParameters
                        {
                            {"refreshAppliances",true}
                        };
                        
                        Logger.LogEvent("Navigating back from MoveApplianceSuccessViewModel.");
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
