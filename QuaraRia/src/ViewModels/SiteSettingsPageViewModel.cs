/*
 * Backs a site settings screen: it holds the selected site and whether the user's role on it is
 * "Primary", and turns button presses into navigation, a help link in the browser, or a confirmed
 * site deletion. Every command handler shares the inherited CanNavigate flag, closing it while its
 * work runs and reopening it in finally, so repeated taps during a pending navigation are ignored.
 * Deletion runs in two steps: the delete command opens a confirmation dialog, and only its confirm
 * button calls RemoveSite. RemoveSite calls the API, prunes the site's entries from the Akavache
 * local cache, then returns to the root or overview page.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
	public class SiteSettingsPageViewModel : BaseViewModel
	{
		/// <summary>
		/// Used only by RemoveSite to delete the site on the server.
		/// </summary>
		private readonly IAPIService _apiService;
		/// <summary>
		/// Supplies the title and detail of both confirmation dialogs and the error message passed
		/// to HandleError.
		/// </summary>
		private readonly DialogMessages _dialogMessages;

		/// <summary>
		/// Chooses which confirmation text the delete dialog shows.
		/// </summary>
		private bool _isPrimaryUser;
		private DirectSite _selectedSite;

		public SiteSettingsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
		{
			// NavigateToHelpCommand needs a lambda because its handler returns Task, while the
			// other handlers are async void and bind directly.
			NavigateToSiteDetailsCommand = new Command(ExecuteNavigateToSiteDetailsCommand);
			NavigateToSiteUsersCommand = new Command(ExecuteNavigateToSiteUsersCommand);
			NavigateToHelpCommand = new Command(async () => { await ExecuteNavigateToHelpCommand(null); });
			NavigateToTransferOwnershipCommand = new Command(ExecuteNavigateToTransferOwnershipCommand);
			BackCommand = new Command(ExecuteBackCommand);
			DeleteSiteCommand = new Command(ExecuteDeleteSiteCommand);

			_apiService = apiService;
			_dialogMessages = dialogMessages;
		}

		public ICommand NavigateToSiteDetailsCommand { get; set; }
		public ICommand NavigateToSiteUsersCommand { get; set; }
		public ICommand NavigateToHelpCommand { get; set; }
		public ICommand NavigateToTransferOwnershipCommand { get; set; }

		public ICommand BackCommand { get; set; }
		public ICommand DeleteSiteCommand { get; set; }

		public DirectSite SelectedSite
		{
			get { return _selectedSite; }
			set { SetProperty(ref _selectedSite, value); }
		}

		public bool IsPrimaryUser
		{
			get { return _isPrimaryUser; }
			set { SetProperty(ref _isPrimaryUser, value); }
		}

		public override void Initialize(INavigationParameters parameters)
		{
			base.Initialize(parameters);
			// When the parameter is absent, SelectedSite keeps its current value, and the next
			// line still reads its RoleName, so the site must already be set by the time this
			// runs.
			if (parameters.ContainsKey(nameof(SelectedSite)))
			{
				SelectedSite = parameters.GetValue<DirectSite>(nameof(SelectedSite));
			}
			// The role comparison is exact and case-sensitive: only the string "Primary" makes
			// IsPrimaryUser true.
			IsPrimaryUser = SelectedSite.RoleName == "Primary";
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			try
			{
				// Reapplies the site when navigation delivers one again; unlike Initialize, a
				// failure here is caught and only logged.
				if (parameters.ContainsKey(nameof(SelectedSite)))
				{
					SelectedSite = parameters.GetValue<DirectSite>(nameof(SelectedSite));
					IsPrimaryUser = SelectedSite.RoleName == "Primary";
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		private async void ExecuteNavigateToSiteDetailsCommand(object obj)
		{
			// Uses the null-conditional operator so logging works even without a site, but the
			// navigation below dereferences SelectedSite.
			Logger.LogEvent($"User has pressed the Site details button. Site Id: {SelectedSite?.Id}.");

			if (CanNavigate)
			{
				CanNavigate = false;

				try
				{
					// The details page receives the result of SelectedSite.Clone() rather than
					// this instance, while the users and transfer pages receive the instance
					// itself.
					INavigationParameters param = new NavigationParameters
					{
						{ "site", SelectedSite.Clone() }
					};

					await NavigationService.NavigateAsync("SiteDetailsPage", param);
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

		private async void ExecuteNavigateToSiteUsersCommand(object obj)
		{
			Logger.LogEvent($"User has pressed the navigate to Site users button. Site Id: {SelectedSite?.Id}.");

			if (CanNavigate)
			{
				CanNavigate = false;

				try
				{
					INavigationParameters param = new NavigationParameters
					{
						{ "loadUsers", true },
						{ "site", SelectedSite }
					};

					await NavigationService.NavigateAsync("UsersPage", param);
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

		private async Task ExecuteNavigateToHelpCommand(object obj)
		{
			Logger.LogEvent($"User has pressed the help button. Site Id: {SelectedSite?.Id}. Launching HelpUrl in browser.");

			if (CanNavigate)
			{
				CanNavigate = false;

				try
				{
					// The URL is looked up asynchronously by key; a null or malformed result makes
					// new Uri throw, which is caught and logged.
					string url = await Constants.GetUrl("HelpUrl");
					await Browser.OpenAsync(new Uri(url));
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

		private async void ExecuteDeleteSiteCommand(object obj)
		{
			Logger.LogEvent($"User pressed the delete Site button. Is User Primary User: {IsPrimaryUser}. Site Id: {SelectedSite?.Id}.");

			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					// The two branches build identical dialogs and differ only in which
					// DialogMessages entry supplies the title and detail.
					if (IsPrimaryUser)
					{
						CommonDialogConfig config = new CommonDialogConfig(_dialogMessages.DeleteSite_Confirmation.Title, _dialogMessages.DeleteSite_Confirmation.Detail, string.Empty, nameof(ExecuteDeleteSiteCommand))
						{
							Image = "gr_adv"
						};
						// Cancel has no action, so it just closes the dialog; only the confirm
						// button triggers the deletion.
						config.Buttons = new List<MobileControls.Model.ControlModels.DialogButton>()
						 {
							 new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.CancelUppercase },
							 new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.YesDeleteUppercase , ButtonAction = async () => {
								// The outer finally has reopened CanNavigate once the dialog
								// navigation returned, so the confirm action closes it again for
								// the duration of RemoveSite.
								CanNavigate = false;
								try
								{
									await RemoveSite(SelectedSite);
								}
								finally
								{
									CanNavigate = true;
								}
							}, TextColor = Color.FromHex("#FFE4385C"), IsBold = true}
						 };

						INavigationParameters commonDialogParamApplianceId = new NavigationParameters
						{
							{ "commonDialogConfig", config }
						};
						// Awaiting this only covers opening the dialog, not the user's choice,
						// which runs later through the button action.
						await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
					}
					else
					{
						CommonDialogConfig config = new CommonDialogConfig(_dialogMessages.DeleteSite_Confirmation_Secondary.Title, _dialogMessages.DeleteSite_Confirmation_Secondary.Detail, string.Empty, nameof(ExecuteDeleteSiteCommand))
						{
							Image = "gr_adv"
						};
						config.Buttons = new List<MobileControls.Model.ControlModels.DialogButton>()
						 {
							 new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.CancelUppercase },
							 new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.YesDeleteUppercase , ButtonAction = async () => {
								CanNavigate = false;
								try
								{
									await RemoveSite(SelectedSite);
								}
								finally
								{
									CanNavigate = true;
								}
							}, TextColor = Color.FromHex("#FFE4385C"), IsBold = true}
						 };

						INavigationParameters commonDialogParamApplianceId = new NavigationParameters
						{
							{ "commonDialogConfig", config }
						};
						await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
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

		private async void ExecuteNavigateToTransferOwnershipCommand(object obj)
		{
			Logger.LogEvent($"User pressed the transfer ownership button. Site Id: {SelectedSite?.Id}.");

			if (CanNavigate)
			{
				CanNavigate = false;

				try
				{
					INavigationParameters param = new NavigationParameters { { "site", SelectedSite } };

					await NavigationService.NavigateAsync("TransferOwnershipPage", param);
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

		private async void ExecuteBackCommand(object obj)
		{
			Logger.LogEvent($"User pressed the back button. Site Id: {SelectedSite?.Id}. Navigating back from {nameof(SiteSettingsPageViewModel)}.");

			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					// Passes loadSiteFromCache to the previous page when going back.
					INavigationParameters param = new NavigationParameters { { "loadSiteFromCache", true } };
					await NavigationService.GoBackAsync(param);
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

		private async Task RemoveSite(DirectSite siteToRemove)
		{
			try
			{
				// Guards on SelectedSite rather than on the siteToRemove argument; the cache
				// filters below also match on SelectedSite.Id.
				if (SelectedSite != null)
				{
					// The loading overlay stays up for the API call and all cache updates, and is
					// disposed when the using block ends.
					using (_dialogs.Loading(LanguageResources.Deleting))
					{
						Logger.LogEvent($"Calling API to delete Site. Site Id: {SelectedSite?.Id}.");

						// If the API call throws, control jumps to HandleError and the local cache
						// is left unchanged.
						await _apiService.DeleteSite(siteToRemove);

						Logger.LogEvent($"Returned from API successfully, Updating local storage. Result: Site deleted. Site Id: {SelectedSite?.Id}.");

						// Catch turns a missing or unreadable "Sites" entry into an empty list, so
						// the filter and write-back still run and store an empty list.
						var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
						sites = sites.Where(x => x.Id != SelectedSite.Id).ToList();
						await BlobCache.LocalMachine.InsertObject("Sites", sites);

						// Site users are pruned by their SiteId, the same way schedules are below.
						var siteUsers = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));
						siteUsers = siteUsers.Where(x => x.SiteId != SelectedSite.Id).ToList();
						await BlobCache.LocalMachine.InsertObject("SiteUsers", siteUsers);

						// Zones are cached per site under a key built from the Id, for example
						// "Zones42" for an Id of 42, so that entry is removed outright instead of
						// being filtered.
						await BlobCache.LocalMachine.InvalidateObject<List<DirectZone>>($"Zones{SelectedSite.Id}");

						var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
						schedules = schedules.Where(x => x.SiteId != SelectedSite.Id).ToList();
						await BlobCache.LocalMachine.InsertObject("Schedules", schedules);

						if (IsAccessbilityEnabled)
						{
							// Announces the deleted site's name to the screen reader only when
							// accessibility is enabled.
							DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedSite.Name} {ScreenReaderLanguageResources.Deleted}");
						}

						// BeginInvokeOnMainThread only queues the navigation without waiting for
						// it, so the overlay is dismissed and RemoveSite returns before the page
						// changes.
						Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(Guid.Empty, false, true));
					}
				}
				else
				{
					Logger.LogEvent("Could not delete site. Site is null.");
				}
			}
			catch (Exception ex)
			{
				// Any failure in the API call or cache updates is handed to HandleError together
				// with the deletion error message.
				HandleError(ex, nameof(RemoveSite), "SiteSettingsPage", _dialogMessages.DeleteSite_Error);
			}
		}
	}
}
