// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindableProperty and BindableObject, the property store
// every view, page and cell stands on (defaults, change callbacks, attached properties, bindings).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    /// <summary>
    /// Describes a property whose value lives in a BindableObject's store.
    /// </summary>
    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        #region Properties

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal bool IsAttached { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; private set; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; private set; }
        internal ValidateValueDelegate ValidateValue { get; private set; }
        internal CoerceValueDelegate CoerceValue { get; private set; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; private set; }

        #endregion

        #region Factories

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            // There is no check that a non-null defaultValue fits returnType, and no null checks
            // on the name and types. Xamarin.Forms throws ArgumentException for a default that
            // does not match the return type and ArgumentNullException for a null name or type.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                ValidateValue = validateValue,
                PropertyChanged = propertyChanged,
                PropertyChanging = propertyChanging,
                CoerceValue = coerceValue,
                DefaultValueCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var property = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            property.IsAttached = true;
            return property;
        }

        #endregion
    }

    /// <summary>
    /// An object whose properties are BindableProperty values that bindings and XAML can set.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.ApplyBindingContext());

        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, BindingExpressionBase> _bindings = new Dictionary<BindableProperty, BindingExpressionBase>();
        private readonly Dictionary<BindableProperty, Queue<(object, bool)>> _delayed = new Dictionary<BindableProperty, Queue<(object, bool)>>();
        private bool _contextInherited;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        #region Values

        public object GetValue(BindableProperty property)
        {
            if (_values.TryGetValue(property, out var value))
            {
                return value;
            }
            if (property.DefaultValueCreator != null)
            {
                value = property.DefaultValueCreator(this);
                _values[property] = value;
                return value;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
            {
                _contextInherited = false;
            }
            SetValueCore(property, value, false);
        }

        /// <summary>
        /// PropertyChanged is raised even when the cleared value equals the default, and
        /// PropertyChanging is never raised. Xamarin.Forms raises both only when the value actually
        /// changes.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            var old = GetValue(property);
            _values.Remove(property);
            RaiseChanged(property, old, GetValue(property), null);
        }

        public bool IsSet(BindableProperty property) => _values.ContainsKey(property);

        /// <summary>
        /// Sets a value; fromBinding marks a value that a binding delivers, which must not flow back to the source
        /// nor remove the binding.
        /// </summary>
        internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (!ValueConverter.TryConvert(value, property.ReturnType, out value)
                || (property.ValidateValue != null && !property.ValidateValue(this, value)))
            {
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            }
            if (property.CoerceValue != null)
            {
                value = property.CoerceValue(this, value);
            }
            // As on the phone: a value set again while this property is being set (from its change callback or
            // handlers) is applied after that set ends.
            if (_delayed.TryGetValue(property, out var delayed))
            {
                delayed.Enqueue((value, fromBinding));
                return;
            }
            _delayed[property] = delayed = new Queue<(object, bool)>();
            try
            {
                SetValueActual(property, value, fromBinding);
                while (delayed.Count > 0)
                {
                    var (next, nextFromBinding) = delayed.Dequeue();
                    SetValueActual(property, next, nextFromBinding);
                }
            }
            finally
            {
                _delayed.Remove(property);
            }
        }

        private void SetValueActual(BindableProperty property, object value, bool fromBinding)
        {
            _bindings.TryGetValue(property, out var binding);
            if (!fromBinding && binding != null && (binding.Mode == BindingMode.OneWay || binding.Mode == BindingMode.OneTime))
            {
                RemoveBinding(property);
                binding = null;
            }
            var old = GetValue(property);
            var same = property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value);
            if (same)
            {
                _values[property] = value;
                return;
            }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            _values[property] = value;
            RaiseChanged(property, old, value, fromBinding ? null : binding);
        }

        private void RaiseChanged(BindableProperty property, object old, object value, BindingExpressionBase binding)
        {
            binding?.PushToSource(value);
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        #endregion

        #region Bindings

        /// <summary>
        /// A null binding fails here with NullReferenceException when CreateExpression is called.
        /// Xamarin.Forms throws ArgumentNullException instead.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            var expression = binding.CreateExpression(this, targetProperty);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        /// <summary>
        /// Instance form of BindableObjectExtensions.SetBinding, for unqualified calls inside subclasses.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.TryGetValue(property, out var expression))
            {
                _bindings.Remove(property);
                expression.Detach();
            }
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable._contextInherited && bindable.IsSet(BindingContextProperty))
            {
                return;
            }
            bindable._contextInherited = true;
            bindable.SetValueCore(BindingContextProperty, value, true);
        }

        private void ApplyBindingContext()
        {
            foreach (var expression in new List<BindingExpressionBase>(_bindings.Values))
            {
                expression.Apply();
            }
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Notification

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        #endregion
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }
}
