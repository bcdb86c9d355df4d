// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): pages (ContentPage, NavigationPage, MultiPage/TabbedPage) with
// their Appearing/Disappearing and back-button lifecycle, and INavigation over the navigation and modal stacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

        private bool _appeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        #region Lifecycle

        /// <summary>
        /// The page became visible (the platform's call); a container passes it on to its visible child.
        /// </summary>
        public void SendAppearing()
        {
            if (_appeared)
            {
                return;
            }
            _appeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            VisibleChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_appeared)
            {
                return;
            }
            VisibleChild?.SendDisappearing();
            _appeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The child page a container shows (NavigationPage's top, MultiPage's current one).
        /// </summary>
        internal virtual Page VisibleChild => null;

        /// <summary>
        /// A container's visible child changed: while the container is shown, one disappears and the other appears.
        /// </summary>
        internal void SwitchVisible(Page from, Page to)
        {
            if (_appeared)
            {
                from?.SendDisappearing();
                to?.SendAppearing();
            }
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// The hardware back button, sent to the top page; false lets the platform close the app.
        /// </summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// By default a modal page closes itself; any other page leaves the back press to the platform.
        /// </summary>
        protected virtual bool OnBackButtonPressed()
        {
            var application = Application.Current;
            if (application == null || !application.ModalPages.Contains(this))
            {
                return false;
            }
            Navigation.PopModalAsync();
            return true;
        }

        #endregion
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: Layout.SwapChild);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        private readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Page CurrentPage => _stack.LastOrDefault();

        public Page RootPage => _stack.FirstOrDefault();

        internal IReadOnlyList<Page> Stack => _stack;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        #region Stack

        public Task PushAsync(Page page, bool animated = true)
        {
            var previous = CurrentPage;
            Push(page);
            SwitchVisible(previous, page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync(bool animated = true)
        {
            if (_stack.Count < 2)
            {
                return Task.FromResult<Page>(null);
            }
            var page = CurrentPage;
            Remove(page);
            SwitchVisible(page, CurrentPage);
            return Task.FromResult(page);
        }

        public Task PopToRootAsync(bool animated = true)
        {
            var top = CurrentPage;
            foreach (var page in _stack.Skip(1).ToList())
            {
                Remove(page);
            }
            if (top != CurrentPage)
            {
                SwitchVisible(top, CurrentPage);
            }
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            // If before is not on the stack, IndexOf gives -1 and Insert throws
            // ArgumentOutOfRangeException here, whereas Xamarin.Forms checks first and throws
            // ArgumentException.
            _stack.Insert(_stack.IndexOf(before), page);
            AddLogicalChild(page);
        }

        internal void RemovePage(Page page)
        {
            // If the page is both current and root, PopAsync finds fewer than two pages and
            // nothing happens, where Xamarin.Forms throws InvalidOperationException. A page not on
            // the stack is not thrown on either: nothing is removed and CurrentPage change is
            // still raised, while Xamarin.Forms throws ArgumentException.
            if (page == CurrentPage)
            {
                PopAsync(false);
            }
            else
            {
                Remove(page);
            }
        }

        private void Push(Page page)
        {
            _stack.Add(page);
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        private void Remove(Page page)
        {
            _stack.Remove(page);
            RemoveLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        #endregion

        internal override Page VisibleChild => CurrentPage;

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
            {
                return true;
            }
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class MultiPage<T> : Page where T : Page
    {
        private readonly IList<T> _children;
        private T _currentPage;

        protected MultiPage()
        {
            _children = new OwnedList<T>(p =>
            {
                AddLogicalChild(p);
                if (CurrentPage == null)
                {
                    CurrentPage = p;
                }
            }, p =>
            {
                RemoveLogicalChild(p);
                if (CurrentPage == p)
                {
                    CurrentPage = _children.FirstOrDefault();
                }
            });
        }

        public event EventHandler CurrentPageChanged;

        public IList<T> Children => _children;

        public T CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage == value)
                {
                    return;
                }
                var previous = _currentPage;
                _currentPage = value;
                SwitchVisible(previous, value);
                OnPropertyChanged();
                OnCurrentPageChanged();
            }
        }

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        internal override Page VisibleChild => CurrentPage;

        protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() == true || base.OnBackButtonPressed();
    }

    public class TabbedPage : MultiPage<Page>
    {
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>
    /// An element's navigation: the stack of the nearest NavigationPage at or above it, and the application's modal
    /// stack.
    /// </summary>
    internal sealed class NavigationImpl : INavigation
    {
        private readonly Element _owner;

        public NavigationImpl(Element owner)
        {
            _owner = owner;
        }

        private NavigationPage NavigationPage
        {
            get
            {
                for (var element = _owner; element != null; element = element.Parent)
                {
                    if (element is NavigationPage page)
                    {
                        return page;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Every stack method here, pops and removals included, throws this same PushAsync message
        /// when the owner has no NavigationPage above it, while the Xamarin.Forms Android messages
        /// name the method that was called.
        /// </summary>
        private NavigationPage Required => NavigationPage
            ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => NavigationPage?.Stack.ToList() ?? new List<Page>();

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalPages.ToList() ?? new List<Page>();

        public void InsertPageBefore(Page page, Page before) => Required.InsertPageBefore(page, before);

        public Task<Page> PopAsync() => Required.PopAsync();

        public Task<Page> PopAsync(bool animated) => Required.PopAsync(animated);

        public Task<Page> PopModalAsync() => Application.Current.PopModal();

        public Task<Page> PopModalAsync(bool animated) => Application.Current.PopModal();

        public Task PopToRootAsync() => Required.PopToRootAsync();

        public Task PopToRootAsync(bool animated) => Required.PopToRootAsync(animated);

        public Task PushAsync(Page page) => Required.PushAsync(page);

        public Task PushAsync(Page page, bool animated) => Required.PushAsync(page, animated);

        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);

        public Task PushModalAsync(Page page, bool animated) => Application.Current.PushModal(page);

        public void RemovePage(Page page) => Required.RemovePage(page);
    }
}
