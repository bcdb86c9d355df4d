/*
 * Gives the navigation page a Prism view model whose navigation callbacks do nothing.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace QuaraRia.ViewModels
{
    public class NavigationPageViewModel : INavigationAware
    {
        public NavigationPageViewModel()
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
    }
}
