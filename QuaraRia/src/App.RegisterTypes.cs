/*
 * Registers the app's dependencies with the Prism container at start: the configuration first,
 * then the popup navigation service, then the shared services as single instances, and last every
 * page that navigation can reach, each under its class name. A page registered with a view model
 * type gets that view model. A page registered without one gets the view model Prism finds by its
 * naming convention. A page missing here can't be navigated to by name.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Services;
using QuaraRia.ViewModels;
using QuaraRia.Views;
using Prism.Ioc;
using Xamarin.Forms;

namespace QuaraRia
{
    public partial class App
    {
        /// <summary>
        /// Registers the configuration, the services and every page the app navigates to.
        /// </summary>
        /// <param name="containerRegistry"></param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Runs before any other registration, so whatever it registers is already in the
            // container when the later types are registered.
            LoadConfiguration(containerRegistry);
            // From the Prism popup plugin; it lets the navigation service show popup pages as well
            // as ordinary ones, and it comes before the page registrations that use it.
            containerRegistry.RegisterPopupNavigationService();

            #region Services
            // Each singleton is built once, when first resolved, and that one instance is shared
            // by every page and view model that asks for its interface.
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IClient, Client>();
            containerRegistry.RegisterSingleton<IGuestClient, GuestClient>();
            containerRegistry.RegisterSingleton<IAPIService, APIService>();
            containerRegistry.RegisterSingleton<IFeatureTogglesService, FeatureTogglesService>();
            // These two are registered by their own class, not an interface, so a constructor must
            // ask for the concrete type to get the shared instance.
            containerRegistry.RegisterSingleton<DialogMessages>();
            containerRegistry.RegisterSingleton<BLEService>();
            #endregion

            #region Pages with their view model by name
            // The type pair binds the page to the named view model directly, with no naming
            // convention; the navigation key is still the page's class name.
            containerRegistry.RegisterForNavigation<NavigationPage, NavigationPageViewModel>();
            containerRegistry.RegisterForNavigation<SelectZoneMulti, SelectZoneViewModel>();
            containerRegistry.RegisterForNavigation<SelectScheduleMulti, SelectScheduleViewModel>();
            // These three dialog pages share one view model class, but each page that is created
            // gets its own view model instance, since that class isn't a singleton.
            containerRegistry.RegisterForNavigation<DialogMessageWithImage, DialogMessageViewModel>();
            containerRegistry.RegisterForNavigation<DialogMessageNoImage, DialogMessageViewModel>();
            containerRegistry.RegisterForNavigation<DialogMessageNoImageBig, DialogMessageViewModel>();
            containerRegistry.RegisterForNavigation<DialogScheduleWeeklyView, DialogScheduleWeeklyViewViewModel>();
            #endregion

            #region Pages with their view model by convention
            // With no view model given, Prism looks one up by convention from the page's name. The
            // key to navigate by is the class name, so renaming a page class breaks every
            // navigation string that names it.
            containerRegistry.RegisterForNavigation<LoginSignup>();
            containerRegistry.RegisterForNavigation<LoadingPage>();
            containerRegistry.RegisterForNavigation<UpdateAppPage>();
            // This key is the name under which a CommonDialogConfig is sent, with the parameter
            // "commonDialogConfig".
            containerRegistry.RegisterForNavigation<CommonDialog>();
            // This key is the name under which a ContextDialogConfig is sent, with the parameter
            // "config".
            containerRegistry.RegisterForNavigation<CommonContextDialog>();
            containerRegistry.RegisterForNavigation<UsersPage>();
            containerRegistry.RegisterForNavigation<TransferOwnershipPage>();
            containerRegistry.RegisterForNavigation<TransferOwnershipSuccess>();
            containerRegistry.RegisterForNavigation<ZoneSettingsPage>();
            containerRegistry.RegisterForNavigation<AddZone>();
            containerRegistry.RegisterForNavigation<AddApplianceVerifyPage>();
            containerRegistry.RegisterForNavigation<AddApplianceName>();
            containerRegistry.RegisterForNavigation<InfoPage>();
            containerRegistry.RegisterForNavigation<VoiceSetupLanding>();
            containerRegistry.RegisterForNavigation<VoiceLinkAccount>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<SitesPageNew>();
            containerRegistry.RegisterForNavigation<SchedulesList>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<AppNoLongerSupportedPage>();
            // Receives the list of info cards as the "cardsList" parameter, such as
            // InfoCardLists.IntroCards.
            containerRegistry.RegisterForNavigation<InfoCardPage>();
            containerRegistry.RegisterForNavigation<DialogCountryPicker>();
            containerRegistry.RegisterForNavigation<DialogMessageTerms>();
            containerRegistry.RegisterForNavigation<SiteSettingsPage>();
            containerRegistry.RegisterForNavigation<SiteDetailsPage>();
            containerRegistry.RegisterForNavigation<AddEditSite>();
            containerRegistry.RegisterForNavigation<AddSiteSuccess>();
            containerRegistry.RegisterForNavigation<DialogSFPicker>();
            containerRegistry.RegisterForNavigation<SelectSite>();
            containerRegistry.RegisterForNavigation<DialogDeleteUser>();
            containerRegistry.RegisterForNavigation<DialogTransferOwnership>();
            containerRegistry.RegisterForNavigation<DialogOverride>();
            containerRegistry.RegisterForNavigation<AddZoneAppliance>();
            containerRegistry.RegisterForNavigation<AddZoneSuccess>();
            containerRegistry.RegisterForNavigation<ZoneOverviewPage>();
            containerRegistry.RegisterForNavigation<SetZoneTemperaturePage>();
            containerRegistry.RegisterForNavigation<MoveAppliancesPage>();
            containerRegistry.RegisterForNavigation<SelectZone>();
            containerRegistry.RegisterForNavigation<MoveApplianceSuccess>();
            containerRegistry.RegisterForNavigation<RenameAppliance>();
            containerRegistry.RegisterForNavigation<ApplianceDetailsPage>();
            containerRegistry.RegisterForNavigation<ScanQRCodePage>();
            containerRegistry.RegisterForNavigation<AddApplianceTakeOwnership>();
            containerRegistry.RegisterForNavigation<AddEditApplianceBLE>();
            containerRegistry.RegisterForNavigation<DialogConnectingToAppliance>();
            containerRegistry.RegisterForNavigation<DialogApplianceBLEConnectionError>();
            containerRegistry.RegisterForNavigation<WifiList>();
            containerRegistry.RegisterForNavigation<AddApplianceAdvanced>();
            containerRegistry.RegisterForNavigation<AddApplianceToZone>();
            containerRegistry.RegisterForNavigation<DialogAddAppliance>();
            containerRegistry.RegisterForNavigation<AddApplianceSuccess>();
            containerRegistry.RegisterForNavigation<EditApplianceNetwork>();
            containerRegistry.RegisterForNavigation<ScheduleDetailsPage>();
            containerRegistry.RegisterForNavigation<AddSchedule>();
            containerRegistry.RegisterForNavigation<SelectSchedule>();
            containerRegistry.RegisterForNavigation<DialogSchedulePeriodModeAndTime>();
            containerRegistry.RegisterForNavigation<DialogSchedulePeriodMode>();
            containerRegistry.RegisterForNavigation<DialogSchedulePeriodTime>();
            containerRegistry.RegisterForNavigation<DialogCopyToDay>();
            containerRegistry.RegisterForNavigation<DialogMessageResetDaySchedule>();
            containerRegistry.RegisterForNavigation<CopyScheduleSuccess>();
            containerRegistry.RegisterForNavigation<SetScheduleSuccess>();
            containerRegistry.RegisterForNavigation<NotificationsPage>();
            containerRegistry.RegisterForNavigation<DialogNotification>();
            containerRegistry.RegisterForNavigation<EditProfilePage>();
            containerRegistry.RegisterForNavigation<DialogDeleteAccount>();
            containerRegistry.RegisterForNavigation<PrivacyAndTermsPage>();
            containerRegistry.RegisterForNavigation<TestVoiceReadiness>();
            #endregion
        }
    }
}
