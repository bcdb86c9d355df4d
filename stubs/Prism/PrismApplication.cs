// Stand-in for Prism.Forms and Prism.Unity.Forms (Prism, Prism.Unity): the application base that sets up the
// container, lets the platform and the app register their types, and hands the app its navigation service.
using System;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// The platform's registrations, made before the app's own.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// A tab (page or view model) told whether it is the selected one.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    public abstract class PrismApplicationBase : Application
    {
        /// <summary>
        /// Creates the container, registers the navigation service, then the platform's and the app's types,
        /// and calls OnInitialized.
        /// </summary>
        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            var container = new UnityContainerExtension();
            Container = container;
            ViewModelLocator.Factory = (page, type) => container.Resolve(type, typeof(INavigationService), CreateNavigationService(container, page));
            container.Register(typeof(INavigationService), typeof(PageNavigationService));
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = CreateNavigationService(container, null);
            OnInitialized();
        }

        public static new PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        protected IContainerProvider Container { get; }

        /// <summary>
        /// The application's navigation service: it navigates from the page on top.
        /// </summary>
        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        #region Lifecycle

        protected override void OnSleep() => OnTopPage<IApplicationLifecycleAware>(a => a.OnSleep());

        protected override void OnResume() => OnTopPage<IApplicationLifecycleAware>(a => a.OnResume());

        private static void OnTopPage<T>(Action<T> action) where T : class
        {
            var history = PageUtilities.History();
            if (history.Count > 0)
            {
                PageUtilities.InvokeCurrent(history[history.Count - 1], action);
            }
        }

        #endregion

        private static PageNavigationService CreateNavigationService(UnityContainerExtension container, Page page)
        {
            var service = (PageNavigationService)container.Resolve(typeof(INavigationService));
            service.Page = page;
            return service;
        }
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// The application base over the Unity container.
    /// </summary>
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer)
        {
        }
    }
}
