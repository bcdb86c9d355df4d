/*
 * Backs a page that shows one site. The site arrives as the "site" navigation parameter, and its
 * name is copied into SiteName. One command opens "AddEditSite" with a clone of the site and a
 * loadFromCache flag. The other goes back and hands the site over under "SelectedSite". Both
 * commands check and clear the inherited CanNavigate flag, so a second tap while a navigation is
 * pending does nothing.
 */
using QuaraRia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
	public class SiteDetailsPageViewModel : BaseViewModel
	{
		#region Class Variables

		private DirectSite _selectedSite;
		private string _siteAddress;
		private string _siteName;
		#endregion

		public ICommand NavigateBackToHubSettingsCommand { get; set; }
		public ICommand NavigateToEditNameCommand { get; set; }
		public DirectSite SelectedSite
		{
			get { return _selectedSite; }
			set { SetProperty(ref _selectedSite, value); }
		}
		public string SiteAddress
		{
			get { return _siteAddress; }
			set { SetProperty(ref _siteAddress, value); }
		}
		public string SiteName
		{
			get { return _siteName; }
			set { SetProperty(ref _siteName, value); }
		}

		public SiteDetailsPageViewModel(INavigationService navigationService) : base(navigationService)
		{
			NavigateBackToHubSettingsCommand = new Command(BackToHubSettingsPage);
			NavigateToEditNameCommand = new Command(GoToEditNamePage);
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			// When "site" is absent, such as on a return without parameters, SelectedSite keeps
			// its earlier value.
			if (parameters.ContainsKey("site"))
			{
				SelectedSite = parameters.GetValue<DirectSite>("site");
			}

			// If no site was ever passed, SiteName is left unchanged.
			if(SelectedSite != null)
			{
				SiteName = SelectedSite.Name;
			}
		}

		/// <summary>
		/// Method to navigate to the edit site name page.
		/// </summary>
		/// <param name="obj">Command parameter.</param>
		private async void GoToEditNamePage(object obj)
		{
			Logger.LogEvent($"User has pressed the edit site name button. Site Id: {SelectedSite?.Id}. Current Site Name: {SelectedSite?.Name}.");

			if (CanNavigate)
			{
				CanNavigate = false;

				// A failure here, including Clone on a null SelectedSite, is caught and logged
				// rather than thrown from the async void handler.
				try
				{
					var param = new NavigationParameters()
					{
						{ "site", SelectedSite.Clone() },
						{ "loadFromCache", true }
					};
					await NavigationService.NavigateAsync("AddEditSite", param);
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
				}
				finally
				{
					// Runs even after a failed navigation, so the buttons do not stay disabled.
					CanNavigate = true;
				}
			}
		}

		/// <summary>
		/// Method to navigate back to the hub site settings page.
		/// </summary>
		/// <param name="obj">command parameter.</param>
		private async void BackToHubSettingsPage(object obj)
		{
			Logger.LogEvent($"User has pressed the back to site settings button. Site Id: {SelectedSite?.Id}. Navigating back from {nameof(SiteDetailsPageViewModel)}.");

			if (CanNavigate)
			{
				CanNavigate = false;

				try
				{
					var param = new NavigationParameters();
					// This key differs from the "site" key read on arrival, so the previous page
					// must read "SelectedSite".
					param.Add("SelectedSite", SelectedSite);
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
	}
}
