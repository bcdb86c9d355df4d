// Stand-in for Prism.Forms (Prism.Common): what navigation and the application know about the pages on screen,
// and how they call a lifecycle interface on a page and on its view model.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Common
{
    internal static class PageUtilities
    {
        /// <summary>
        /// The pages on screen from bottom to top: the main page (or its navigation stack), each modal page (or
        /// its navigation stack), then the popups. The last one is the page the user sees.
        /// </summary>
        public static List<Page> History()
        {
            var history = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                foreach (var page in new[] { main }.Concat(main.Navigation.ModalStack))
                {
                    history.AddRange(page is NavigationPage navigation ? navigation.Navigation.NavigationStack : new[] { page });
                }
            }
            history.AddRange(PopupNavigation.Instance.PopupStack);
            return history;
        }

        /// <summary>
        /// Whether the page is on Rg.Plugins.Popup's popup stack.
        /// </summary>
        public static bool IsPopup(Page page) => page is PopupPage popup && PopupNavigation.Instance.PopupStack.Contains(popup);

        /// <summary>
        /// Calls action on the page and on its own view model, when they implement T.
        /// </summary>
        public static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page is T view)
            {
                action(view);
            }
            var inherited = page.Parent != null && ReferenceEquals(page.BindingContext, page.Parent.BindingContext);
            if (!inherited && page.BindingContext is T viewModel)
            {
                action(viewModel);
            }
        }

        /// <summary>
        /// Calls action on the page and, for a tabbed page, on its selected tab (each with its view model).
        /// </summary>
        public static void InvokeCurrent<T>(Page page, Action<T> action) where T : class
        {
            Invoke(page, action);
            if (page is TabbedPage tabs && tabs.CurrentPage != null)
            {
                Invoke(tabs.CurrentPage, action);
            }
        }

        /// <summary>
        /// Destroys a removed page, the pages it holds first.
        /// </summary>
        public static void Destroy(Page page)
        {
            var children = page is TabbedPage tabs ? tabs.Children.ToList()
                : page is NavigationPage navigation ? navigation.Navigation.NavigationStack.Reverse().ToList()
                : new List<Page>();
            children.ForEach(Destroy);
            Invoke<IDestructible>(page, d => d.Destroy());
        }
    }
}
