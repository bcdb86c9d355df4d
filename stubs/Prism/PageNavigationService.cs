// Stand-in for Prism.Forms and Prism.Plugin.Popups (Prism.Navigation): navigation by URI over the Xamarin.Forms
// stand-in's pages and Rg.Plugins.Popup's popup stack, with Prism's page and view-model lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Mvvm;
using Prism.Unity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigates from one page (the page of the view model it was given to; none for the application's own).
    /// "/A/B" makes A the main page, "A/B" goes on from the page, ".." leaves a page; a NavigationPage takes the
    /// pages that follow it, "?k=v" gives the page parameters, and a tabbed page's "selectedTab" picks its tab.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        private static int _navigating;

        private readonly UnityContainerExtension _container;

        public PageNavigationService(UnityContainerExtension container)
        {
            _container = container;
        }

        /// <summary>
        /// The page this service navigates from; null: the page on top.
        /// </summary>
        internal Page Page { get; set; }

        /// <summary>
        /// Whether popup pages go on Rg.Plugins.Popup's popup stack (Prism.Plugin.Popups) rather than on the navigation stack.
        /// </summary>
        protected virtual bool UsesPopups => false;

        #region INavigationService

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => Run(() => Navigate(name, parameters));

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) =>
            Run(() => GoBack(CurrentIndex(PageUtilities.History()), 1, parameters));

        internal Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters) => Run(() =>
        {
            var history = PageUtilities.History();
            var index = CurrentIndex(history);
            var navigation = NavigationPageOf(history.Take(index + 1).Last(p => !PageUtilities.IsPopup(p)));
            return GoBack(index, index - history.IndexOf(navigation.RootPage), parameters);
        });

        internal Task<INavigationResult> ClearPopupStackAsync(INavigationParameters parameters) =>
            Run(() => GoBack(PageUtilities.History().Count - 1, PopupNavigation.Instance.PopupStack.Count, parameters));

        internal string GetNavigationUriPath()
        {
            var history = PageUtilities.History();
            var index = CurrentIndex(history);
            var pages = index < 0 && Page != null ? history.Concat(new[] { Page }) : history.Take(index + 1);
            return string.Concat(pages.Select(p => (p.Parent is NavigationPage n && n.RootPage == p ? "/" + n.GetType().Name : string.Empty)
                + "/" + p.GetType().Name + (p is TabbedPage t && t.CurrentPage != null ? "?selectedTab=" + t.CurrentPage.GetType().Name : string.Empty)));
        }

        #endregion

        #region Navigation

        private static async Task<INavigationResult> Run(Func<Task> navigation)
        {
            _navigating++;
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
            finally
            {
                _navigating--;
            }
        }

        /// <summary>
        /// A page that leaves the screen outside navigation (the system back button popped it) is navigated from
        /// and destroyed, and the page now on top is navigated to.
        /// </summary>
        private static void OnDisappearing(object sender, EventArgs e)
        {
            var page = (Page)sender;
            var history = PageUtilities.History();
            if (_navigating > 0 || history.Contains(page))
            {
                return;
            }
            page.Disappearing -= OnDisappearing;
            PageUtilities.InvokeCurrent<INavigatedAware>(page, a => a.OnNavigatedFrom(new NavigationParameters()));
            PageUtilities.Destroy(page);
            if (history.Count > 0)
            {
                PageUtilities.InvokeCurrent<INavigatedAware>(history[history.Count - 1], a => a.OnNavigatedTo(new NavigationParameters()));
            }
        }

        private async Task Navigate(string uri, INavigationParameters parameters)
        {
            var segments = uri.Split('/').Where(s => s.Length > 0).ToList();
            var back = segments.TakeWhile(s => s == "..").Count();
            var history = PageUtilities.History();
            var index = CurrentIndex(history);
            var absolute = uri.StartsWith("/", StringComparison.Ordinal) || history.Count == 0;
            if (!absolute && (index < 0 || index < back - 1))
            {
                throw new InvalidOperationException($"Cannot navigate to {uri} from {Page?.GetType().Name}.");
            }
            var pages = segments.Skip(back).Select(s => CreatePage(s, parameters)).ToList();
            if (pages.Count == 0)
            {
                await GoBack(index, back, parameters);
                return;
            }
            var from = history.LastOrDefault();
            var removed = new List<Page>();
            if (absolute)
            {
                removed.AddRange(history.Where(p => !PageUtilities.IsPopup(p)).Reverse());
                Application.Current.MainPage = pages[0].Page;
                await Push(pages.Skip(1).Select(p => p.Page), pages[0].Page as NavigationPage);
            }
            else
            {
                removed.AddRange(history.GetRange(index - back + 1, back).AsEnumerable().Reverse());
                await Push(pages.Select(p => p.Page), NavigationPageOf(history.Take(index + 1).LastOrDefault(p => !PageUtilities.IsPopup(p))));
                foreach (var page in removed)
                {
                    await Remove(page);
                }
            }
            if (from != null)
            {
                PageUtilities.InvokeCurrent<INavigatedAware>(from, a => a.OnNavigatedFrom(parameters ?? new NavigationParameters()));
            }
            removed.ForEach(PageUtilities.Destroy);
            pages.ForEach(p => PageUtilities.InvokeCurrent<INavigatedAware>(p.Page, a => a.OnNavigatedTo(p.Parameters)));
        }

        /// <summary>
        /// Leaves count pages, from the one at index in the history down (the lower ones first, so that only the
        /// page under them appears); that page is navigated to.
        /// </summary>
        private static async Task GoBack(int index, int count, INavigationParameters parameters)
        {
            var history = PageUtilities.History();
            if (index < count || count < 1)
            {
                throw new InvalidOperationException("There is no page to go back to.");
            }
            parameters = parameters ?? new NavigationParameters();
            var removed = history.GetRange(index - count + 1, count);
            foreach (var page in removed)
            {
                await Remove(page);
            }
            removed.Reverse();
            PageUtilities.InvokeCurrent<INavigatedAware>(removed[0], a => a.OnNavigatedFrom(parameters));
            removed.ForEach(PageUtilities.Destroy);
            PageUtilities.InvokeCurrent<INavigatedAware>(history[index - count], a => a.OnNavigatedTo(parameters));
        }

        /// <summary>
        /// Shows the pages one after the other: popups on the popup stack, a NavigationPage (or any page when there
        /// is no navigation stack to go on) modally, other pages on the navigation stack.
        /// </summary>
        private async Task Push(IEnumerable<Page> pages, NavigationPage navigation)
        {
            foreach (var page in pages)
            {
                if (UsesPopups && page is PopupPage popup)
                {
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                else if (navigation == null || page is NavigationPage)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
                else
                {
                    await navigation.PushAsync(page);
                }
                navigation = page as NavigationPage ?? navigation;
            }
        }

        /// <summary>
        /// Takes a page off the popup stack, its navigation stack or the modal stack.
        /// </summary>
        private static async Task Remove(Page page)
        {
            if (PageUtilities.IsPopup(page))
            {
                await PopupNavigation.Instance.RemovePageAsync((PopupPage)page);
            }
            else if (page.Parent is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1)
            {
                navigation.Navigation.RemovePage(page);
            }
            else if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() == (page.Parent as NavigationPage ?? page))
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                throw new InvalidOperationException($"{page.GetType().Name} is the application's first page.");
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// Creates the page registered under the segment's name, with its view model (and those of its tabs),
        /// selects its tab, initializes them and then marks the selected tab active; its parameters are the
        /// segment's query, then the given ones.
        /// </summary>
        private (Page Page, NavigationParameters Parameters) CreatePage(string segment, INavigationParameters parameters)
        {
            var parts = segment.Split(new[] { '?' }, 2);
            var segmentParameters = new NavigationParameters(parts.Length > 1 ? parts[1] : null);
            foreach (var pair in parameters ?? new NavigationParameters())
            {
                segmentParameters.Add(pair.Key, pair.Value);
            }
            if (!_container.IsRegistered(typeof(object), parts[0]))
            {
                throw new KeyNotFoundException($"No page is registered for navigation under the name '{parts[0]}'.");
            }
            var page = (Page)_container.Resolve(typeof(object), parts[0]);
            page.Disappearing += OnDisappearing;
            ViewModelLocator.Autowire(page);
            var all = new List<Page> { page };
            if (page is TabbedPage tabs)
            {
                all.AddRange(tabs.Children);
                tabs.Children.ToList().ForEach(ViewModelLocator.Autowire);
                var selected = segmentParameters.GetValue<string>("selectedTab");
                tabs.CurrentPage = tabs.Children.FirstOrDefault(c => c.GetType().Name == selected) ?? tabs.CurrentPage;
            }
            all.ForEach(p => PageUtilities.Invoke<IInitialize>(p, i => i.Initialize(segmentParameters)));
            if (page is TabbedPage tabbed)
            {
                TrackActiveTab(tabbed);
            }
            return (page, segmentParameters);
        }

        /// <summary>
        /// Keeps IActiveAware.IsActive of each tab (and its view model) true for the selected tab only, and only while
        /// the tabbed page is shown (a page pushed over it makes the tab inactive until it appears again).
        /// </summary>
        private static void TrackActiveTab(TabbedPage tabs)
        {
            var active = tabs.CurrentPage;
            tabs.Children.ToList().ForEach(c => PageUtilities.Invoke<IActiveAware>(c, a => a.IsActive = c == active));
            tabs.Appearing += (s, e) => PageUtilities.Invoke<IActiveAware>(tabs.CurrentPage, a => a.IsActive = true);
            tabs.Disappearing += (s, e) => PageUtilities.Invoke<IActiveAware>(tabs.CurrentPage, a => a.IsActive = false);
            tabs.CurrentPageChanged += (s, e) =>
            {
                if (active != null)
                {
                    PageUtilities.Invoke<IActiveAware>(active, a => a.IsActive = false);
                }
                active = tabs.CurrentPage;
                if (active != null)
                {
                    PageUtilities.Invoke<IActiveAware>(active, a => a.IsActive = true);
                }
            };
        }

        /// <summary>
        /// Where this service's page is in the history (a tab counts as its tabbed page; -1: not on screen); the top
        /// when it has no page.
        /// </summary>
        private int CurrentIndex(List<Page> history)
        {
            if (Page == null)
            {
                return history.Count - 1;
            }
            for (Element element = Page; element != null; element = element.Parent)
            {
                if (element is Page page && history.Contains(page))
                {
                    return history.LastIndexOf(page);
                }
            }
            return -1;
        }

        private static NavigationPage NavigationPageOf(Element element)
        {
            while (element != null && !(element is NavigationPage))
            {
                element = element.Parent;
            }
            return (NavigationPage)element;
        }

        #endregion
    }

    /// <summary>
    /// Prism.Plugin.Popups' navigation service: popup pages go on the popup stack.
    /// </summary>
    internal sealed class PopupPageNavigationService : PageNavigationService
    {
        public PopupPageNavigationService(UnityContainerExtension container) : base(container)
        {
        }

        protected override bool UsesPopups => true;
    }
}
