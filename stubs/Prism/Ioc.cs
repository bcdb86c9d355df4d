// Stand-in for Prism.Core, Prism.Forms and Prism.Unity.Forms (Prism.Ioc, Prism.Unity): the container façade the
// application registers its services and pages with, over the served Unity container.
using System;
using System.Linq;
using Prism.Mvvm;
using Prism.Navigation;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    public static class IContainerRegistryExtensions
    {
        #region Services

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));

        #endregion

        #region Navigation

        /// <summary>
        /// Makes the page navigable by name (its class name unless given); its view model is found by convention.
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page =>
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        /// <summary>
        /// Makes the page navigable by name (its class name unless given), with the given view model.
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TView : Page
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            return registry.RegisterForNavigation<TView>(name);
        }

        /// <summary>
        /// Prism.Plugin.Popups: navigation that shows popup pages through Rg.Plugins.Popup's PopupNavigation.
        /// </summary>
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry registry) =>
            registry.Register(typeof(INavigationService), typeof(PopupPageNavigationService));

        #endregion
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;

    /// <summary>
    /// The container façade over one Unity container.
    /// </summary>
    internal sealed class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public UnityContainerExtension()
        {
            _container.RegisterInstance<IContainerProvider>(this);
            _container.RegisterInstance(this);
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            _container.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            _container.RegisterType(from, to);
            return this;
        }

        /// <summary>
        /// A named registration; a page's constructor is the longest one without a page parameter (pages take
        /// services, never other pages: NavigationPage is made empty, not around a new page).
        /// </summary>
        public IContainerRegistry Register(Type from, Type to, string name)
        {
            var constructor = to.GetConstructors()
                .Where(c => !typeof(Page).IsAssignableFrom(to) || c.GetParameters().All(p => !typeof(Page).IsAssignableFrom(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length).First();
            _container.RegisterType(from, to, name, new InjectionConstructor(constructor.GetParameters().Select(p => (object)p.ParameterType).ToArray()));
            return this;
        }

        public bool IsRegistered(Type type, string name) => _container.IsRegistered(type, name);

        public object Resolve(Type type) => _container.Resolve(type);

        public object Resolve(Type type, string name) => _container.Resolve(type, name);

        /// <summary>
        /// Resolves type, with the given instance for every dependency of type dependencyType.
        /// </summary>
        public object Resolve(Type type, Type dependencyType, object dependency) => _container.Resolve(type, new DependencyOverride(dependencyType, dependency));
    }
}
