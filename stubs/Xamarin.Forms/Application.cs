// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Application (MainPage, modal stack, Properties kept in the
// phone's app-data folder, Resources, lifecycle), Device, DependencyService and MessagingCenter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        private static readonly JsonSerializerSettings PropertySettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly List<Page> _modalPages = new List<Page>();
        private Page _mainPage;
        private ResourceDictionary _resources;
        private IDictionary<string, object> _properties;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        /// <summary>
        /// The root page; setting it closes the modal pages and shows the new root.
        /// </summary>
        public Page MainPage
        {
            get => _mainPage;
            // Null is accepted here, and setting the current page again still detaches it and
            // sends Disappearing and Appearing anew. Xamarin.Forms throws ArgumentNullException
            // for a null MainPage and does nothing when the page is unchanged.
            set
            {
                var previous = Top;
                foreach (var page in _modalPages.ToList())
                {
                    _modalPages.Remove(page);
                    RemoveLogicalChild(page);
                }
                RemoveLogicalChild(_mainPage);
                _mainPage = value;
                AddLogicalChild(value);
                previous?.SendDisappearing();
                value?.SendAppearing();
                OnPropertyChanged();
            }
        }

        #region Properties store

        private static string PropertiesFile => Path.Combine(World.WorldSettings.AppDataDirectory, "PropertyStore.forms");

        public IDictionary<string, object> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = File.Exists(PropertiesFile)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesFile), PropertySettings)
                        : new Dictionary<string, object>();
                }
                return _properties;
            }
        }

        /// <summary>
        /// The file is written synchronously before an already completed task is returned.
        /// Xamarin.Forms saves through the platform's serializer asynchronously.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(Properties, PropertySettings));
            return Task.CompletedTask;
        }

        #endregion

        #region Lifecycle (the platform calls Send*)

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();

        public void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        public void SendResume() => OnResume();

        #endregion

        #region Modal stack

        internal IReadOnlyList<Page> ModalPages => _modalPages;

        private Page Top => _modalPages.LastOrDefault() ?? _mainPage;

        internal Task PushModal(Page page)
        {
            var previous = Top;
            _modalPages.Add(page);
            AddLogicalChild(page);
            previous?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            var page = _modalPages.LastOrDefault();
            if (page == null)
            {
                return Task.FromResult<Page>(null);
            }
            _modalPages.Remove(page);
            RemoveLogicalChild(page);
            page.SendDisappearing();
            Top?.SendAppearing();
            return Task.FromResult(page);
        }

        #endregion
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        /// <summary>
        /// This stub always reports Android, whatever the host is. Xamarin.Forms reports the
        /// platform the app actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action) => MainThreadQueue.Post(action);

        /// <summary>
        /// Calls back on the main thread every interval for as long as the callback returns true.
        /// </summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThreadQueue.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (Timers)
                {
                    Timers.Remove(timer);
                }
                timer.Dispose();
            }));
            lock (Timers)
            {
                Timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    #region DependencyService

    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    /// <summary>
    /// Finds the implementation of a platform service: registered ones first, then the classes named by
    /// [assembly: Dependency(typeof(X))] in the loaded assemblies; null when there is none.
    /// </summary>
    public static class DependencyService
    {
        private static readonly List<Type> Implementations = new List<Type>();
        private static readonly Dictionary<Type, Type> Mapped = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (Implementations)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && Instances.TryGetValue(typeof(T), out var instance))
                {
                    return (T)instance;
                }
                var type = FindImplementation(typeof(T));
                if (type == null)
                {
                    ScanAssemblies();
                    type = FindImplementation(typeof(T));
                }
                if (type == null)
                {
                    return null;
                }
                var created = (T)Activator.CreateInstance(type);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance)
                {
                    Instances[typeof(T)] = created;
                }
                return created;
            }
        }

        public static void Register<T>() where T : class
        {
            lock (Implementations)
            {
                Implementations.Add(typeof(T));
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (Implementations)
            {
                Mapped[typeof(T)] = typeof(TImpl);
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (Implementations)
            {
                Instances[typeof(T)] = instance;
            }
        }

        private static Type FindImplementation(Type target) =>
            Mapped.TryGetValue(target, out var type) ? type : Implementations.FirstOrDefault(target.IsAssignableFrom);

        private static void ScanAssemblies()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(Scanned.Add))
            {
                Implementations.AddRange(assembly.GetCustomAttributes<DependencyAttribute>().Select(a => a.Implementor));
            }
        }
    }

    #endregion

    /// <summary>
    /// Messages by name and sender type (and argument type); callbacks run synchronously on Send.
    /// </summary>
    public static class MessagingCenter
    {
        /// <summary>
        /// Subscribers and callbacks are held by strong references until they are unsubscribed.
        /// Xamarin.Forms holds them weakly, so a forgotten subscriber can still be collected. Null
        /// subscribers or callbacks are not rejected here either, where Xamarin.Forms throws
        /// ArgumentNullException.
        /// </summary>
        private static readonly List<(string Message, Type Sender, Type Args, object Subscriber, Action<object, object> Callback)> Subscriptions =
            new List<(string, Type, Type, object, Action<object, object>)>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(message, typeof(TSender), null, sender, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
            Deliver(message, typeof(TSender), typeof(TArgs), sender, args);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        private static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            lock (Subscriptions)
            {
                Subscriptions.Add((message, sender, args, subscriber, (s, a) =>
                {
                    if (source == null || source == s)
                    {
                        callback(s, a);
                    }
                }));
            }
        }

        private static void Deliver(string message, Type sender, Type args, object senderValue, object argsValue)
        {
            List<Action<object, object>> callbacks;
            lock (Subscriptions)
            {
                callbacks = Subscriptions.Where(s => s.Message == message && s.Sender == sender && s.Args == args).Select(s => s.Callback).ToList();
            }
            callbacks.ForEach(c => c(senderValue, argsValue));
        }

        private static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == sender && s.Args == args);
            }
        }
    }
}
