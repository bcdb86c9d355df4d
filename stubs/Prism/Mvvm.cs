// Stand-in for Prism.Core and Prism.Forms (Prism.Mvvm): BindableBase, and the view-model locator that gives each
// page created by navigation its view model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base of view models: properties that raise PropertyChanged when their value changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null) =>
            SetProperty(ref storage, value, null, propertyName);

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Finds a page's view model: the one registered with the page type, else by naming convention
    /// (X.Views.Name → X.ViewModels.NameViewModel, or NameModel when Name ends in "View", in the page's assembly).
    /// </summary>
    public static class ViewModelLocator
    {
        private static readonly Dictionary<Type, Type> Registered = new Dictionary<Type, Type>();

        /// <summary>
        /// Creates a view model of the given type for the given page (set by the application: through the container).
        /// </summary>
        internal static Func<Page, Type, object> Factory { get; set; }

        internal static void Register(Type viewType, Type viewModelType) => Registered[viewType] = viewModelType;

        /// <summary>
        /// Gives the page its view model, unless it has a binding context already.
        /// </summary>
        internal static void Autowire(Page page)
        {
            if (page.BindingContext != null)
            {
                return;
            }
            var type = ViewModelType(page.GetType());
            if (type != null)
            {
                page.BindingContext = Factory(page, type);
            }
        }

        private static Type ViewModelType(Type viewType)
        {
            if (Registered.TryGetValue(viewType, out var type))
            {
                return type;
            }
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name + suffix);
        }
    }
}
