using Prism.Navigation;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// View model to manage user interactions with the no internet popup
    /// </summary>
    public class PopupNoInternetViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the same instance passed to the base constructor; readonly, so set only here.
        /// </summary>
        private readonly INavigationService _navigationService;

        public PopupNoInternetViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
