/*
 * A loading page view model that only passes the navigation service to its base.
 */
using Prism.Navigation;

namespace QuaraRia.ViewModels
{
    public class LoadingPageViewModel : BaseViewModel
    {
        public LoadingPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
