// Stand-in for Prism.Forms and Prism.Plugin.Popups (Prism.Navigation): the navigation service contract, its
// parameters and result, the page and view-model lifecycle interfaces, and the extension calls the app makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    #region Contracts

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    /// <summary>
    /// The outcome of a navigation: a navigation that fails reports its exception here instead of throwing it.
    /// </summary>
    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    internal sealed class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Called on a page and its view model once, when navigation has created them.
    /// </summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    /// <summary>
    /// Called on a page and its view model when navigation removes the page.
    /// </summary>
    public interface IDestructible
    {
        void Destroy();
    }

    /// <summary>
    /// Called on the current page and its view model when the application sleeps and resumes.
    /// </summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }

    #endregion

    #region Parameters

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
    }

    /// <summary>
    /// Key/value pairs in the order added; a query string ("a=1&amp;b=2") gives string values.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        protected ParametersBase(string query)
        {
            foreach (var pair in (query ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <summary>
        /// The first value under key as T (numbers converted, strings parsed); default(T) when the key is missing.
        /// </summary>
        public T GetValue<T>(string key)
        {
            var value = _entries.FirstOrDefault(e => e.Key == key).Value;
            if (value == null)
            {
                return default;
            }
            if (value is T typed)
            {
                return typed;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is string text)
            {
                return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        public NavigationParameters()
        {
        }

        internal NavigationParameters(string query) : base(query)
        {
        }
    }

    #endregion

    #region Extensions

    public static class INavigationServiceExtensions
    {
        /// <summary>
        /// Goes back to the first page of the navigation stack the service's page is in.
        /// </summary>
        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService navigationService, INavigationParameters parameters = null) =>
            ((PageNavigationService)navigationService).GoBackToRootAsync(parameters);

        /// <summary>
        /// The path of the service's page from the application's root, as a URI ("/NavigationPage/MainPage?selectedTab=X/...").
        /// </summary>
        public static string GetNavigationUriPath(this INavigationService navigationService) =>
            ((PageNavigationService)navigationService).GetNavigationUriPath();
    }

    /// <summary>
    /// Prism.Plugin.Popups.
    /// </summary>
    public static class PopupNavigationExtensions
    {
        /// <summary>
        /// Closes every popup; the page under them is navigated to with the parameters.
        /// </summary>
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool animated = true) =>
            ((PageNavigationService)navigationService).ClearPopupStackAsync(parameters);
    }

    #endregion
}
