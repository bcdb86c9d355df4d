// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Binding, MultiBinding and the engine that keeps a target
// property in step with a path on its source (dotted and indexer paths, INotifyPropertyChanged, converters,
// StringFormat, Source, modes incl. TwoWay).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }

        internal abstract BindingExpressionBase CreateExpression(BindableObject target, BindableProperty property);

        internal object Format(object value) => StringFormat == null ? value : string.Format(StringFormat, value);
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        /// <summary>
        /// Null or blank paths are accepted, and PathObserver treats them as the self path.
        /// Xamarin.Forms throws ArgumentNullException for a null path and ArgumentException for a
        /// blank one.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        internal override BindingExpressionBase CreateExpression(BindableObject target, BindableProperty property) =>
            new BindingExpression(this, target, property);
    }

    [ContentProperty(nameof(Bindings))]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();
        public IMultiValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        internal override BindingExpressionBase CreateExpression(BindableObject target, BindableProperty property) =>
            new MultiBindingExpression(this, target, property);
    }

    /// <summary>
    /// One binding applied to one target property.
    /// </summary>
    internal abstract class BindingExpressionBase
    {
        protected readonly BindableObject Target;
        protected readonly BindableProperty Property;
        private bool _busy;

        protected BindingExpressionBase(BindingBase binding, BindableObject target, BindableProperty property)
        {
            Target = target;
            Property = property;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }

        public BindingMode Mode { get; }

        /// <summary>
        /// (Re)attaches to the source and moves the value the way the mode says.
        /// </summary>
        public abstract void Apply();

        public abstract void Detach();

        protected abstract bool TryGetSourceValue(out object value);

        protected abstract void SetSourceValue(object value);

        /// <summary>
        /// Source to target.
        /// </summary>
        protected void Update()
        {
            if (_busy || Mode == BindingMode.OneWayToSource)
            {
                return;
            }
            _busy = true;
            try
            {
                if (!TryGetSourceValue(out var value) || !ValueConverter.TryConvert(value, Property.ReturnType, out value))
                {
                    // This stub has no FallbackValue, so an unresolved path or a failed conversion
                    // always yields the property's default. Xamarin.Forms uses the binding's
                    // FallbackValue first when one is set.
                    value = Property.DefaultValue;
                }
                Target.SetValueCore(Property, value, true);
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>
        /// Target to source, for TwoWay and OneWayToSource.
        /// </summary>
        public void PushToSource(object value)
        {
            if (_busy || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
            {
                return;
            }
            _busy = true;
            try
            {
                SetSourceValue(value);
            }
            finally
            {
                _busy = false;
            }
        }

        protected void ApplyMode()
        {
            if (Mode == BindingMode.OneWayToSource)
            {
                PushToSource(Target.GetValue(Property));
            }
            else
            {
                Update();
            }
        }
    }

    internal sealed class BindingExpression : BindingExpressionBase
    {
        private readonly Binding _binding;
        private readonly PathObserver _observer;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
            : base(binding, target, property)
        {
            _binding = binding;
            _observer = new PathObserver(binding.Path, Mode == BindingMode.OneTime ? null : (Action)Update);
        }

        public override void Apply()
        {
            _observer.Attach(_binding.Source ?? Target.BindingContext);
            ApplyMode();
        }

        public override void Detach() => _observer.Attach(null);

        protected override bool TryGetSourceValue(out object value)
        {
            if (!_observer.TryGetValue(out value))
            {
                return false;
            }
            if (_binding.Converter != null)
            {
                value = _binding.Converter.Convert(value, Property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            value = _binding.Format(value);
            return true;
        }

        protected override void SetSourceValue(object value)
        {
            if (_binding.Converter != null)
            {
                value = _binding.Converter.ConvertBack(value, _observer.LeafType ?? typeof(object), _binding.ConverterParameter,
                    CultureInfo.CurrentUICulture);
            }
            _observer.TrySetValue(value);
        }
    }

    internal sealed class MultiBindingExpression : BindingExpressionBase
    {
        private readonly MultiBinding _binding;
        private readonly List<(Binding Binding, PathObserver Observer)> _parts;

        public MultiBindingExpression(MultiBinding binding, BindableObject target, BindableProperty property)
            : base(binding, target, property)
        {
            _binding = binding;
            _parts = binding.Bindings.OfType<Binding>().Select(b => (b, new PathObserver(b.Path, Update))).ToList();
        }

        public override void Apply()
        {
            foreach (var part in _parts)
            {
                part.Observer.Attach(part.Binding.Source ?? Target.BindingContext);
            }
            ApplyMode();
        }

        public override void Detach() => _parts.ForEach(p => p.Observer.Attach(null));

        protected override bool TryGetSourceValue(out object value)
        {
            var values = new object[_parts.Count];
            for (var i = 0; i < values.Length; i++)
            {
                var (binding, observer) = _parts[i];
                if (observer.TryGetValue(out values[i]) && binding.Converter != null)
                {
                    values[i] = binding.Converter.Convert(values[i], typeof(object), binding.ConverterParameter, CultureInfo.CurrentUICulture);
                }
                values[i] = binding.Format(values[i]);
            }
            value = _binding.Converter != null
                ? _binding.Converter.Convert(values, Property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture)
                : values;
            if (_binding.StringFormat != null && _binding.Converter == null)
            {
                value = string.Format(_binding.StringFormat, value as object[] ?? new[] { value });
            }
            return true;
        }

        protected override void SetSourceValue(object value)
        {
            var values = _binding.Converter?.ConvertBack(value, _parts.Select(p => p.Observer.LeafType ?? typeof(object)).ToArray(),
                _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            for (var i = 0; values != null && i < values.Length && i < _parts.Count; i++)
            {
                _parts[i].Observer.TrySetValue(values[i]);
            }
        }
    }

    /// <summary>
    /// Follows a path like "A.B[Key].C" from a source object, listening to INotifyPropertyChanged on every step and
    /// calling back when any step changes.
    /// </summary>
    internal sealed class PathObserver
    {
        private readonly List<(string Name, string Index)> _parts = new List<(string, string)>();
        private readonly Action _changed;
        private readonly List<INotifyPropertyChanged> _subscriptions = new List<INotifyPropertyChanged>();
        private object _source;

        public PathObserver(string path, Action changed)
        {
            _changed = changed;
            foreach (var segment in (path ?? ".").Trim().Split('.'))
            {
                var text = segment.Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                var bracket = text.IndexOf('[');
                if (bracket < 0)
                {
                    _parts.Add((text, null));
                    continue;
                }
                if (bracket > 0)
                {
                    _parts.Add((text.Substring(0, bracket), null));
                }
                _parts.Add((null, text.Substring(bracket + 1, text.IndexOf(']') - bracket - 1).Trim()));
            }
        }

        /// <summary>
        /// Type of the last step's property, once the path has been walked.
        /// </summary>
        public Type LeafType { get; private set; }

        public void Attach(object source)
        {
            foreach (var item in _subscriptions)
            {
                item.PropertyChanged -= OnPropertyChanged;
            }
            _subscriptions.Clear();
            _source = source;
            if (source == null || _changed == null)
            {
                return;
            }
            var current = source;
            foreach (var part in _parts)
            {
                if (current is INotifyPropertyChanged notifier)
                {
                    // The handler is subscribed with a strong reference, so each source on the
                    // path keeps this observer alive until Attach runs again. Xamarin.Forms
                    // listens through weak proxies.
                    notifier.PropertyChanged += OnPropertyChanged;
                    _subscriptions.Add(notifier);
                }
                if (!TryStep(current, part, out current) || current == null)
                {
                    break;
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = _subscriptions.IndexOf(sender as INotifyPropertyChanged);
            if (index < 0 || index >= _parts.Count)
            {
                return;
            }
            var (name, key) = _parts[index];
            var changed = e.PropertyName;
            if (string.IsNullOrEmpty(changed) || changed == name
                || (name == null && (changed == "Item" || changed == "Item[]" || changed == $"Item[{key}]" || changed == key)))
            {
                MainThreadQueue.RunOrPost(Refresh);
            }
        }

        /// <summary>
        /// A step changed: walk the path again and tell the binding (on the main thread, as the views live there).
        /// </summary>
        private void Refresh()
        {
            if (_source == null)
            {
                return;
            }
            Attach(_source);
            _changed();
        }

        public bool TryGetValue(out object value)
        {
            value = _source;
            if (_source == null)
            {
                return false;
            }
            foreach (var part in _parts)
            {
                if (value == null || !TryStep(value, part, out value))
                {
                    return false;
                }
            }
            return true;
        }

        public bool TrySetValue(object value)
        {
            if (_parts.Count == 0 || _source == null)
            {
                return false;
            }
            var current = _source;
            for (var i = 0; i < _parts.Count - 1; i++)
            {
                if (current == null || !TryStep(current, _parts[i], out current))
                {
                    return false;
                }
            }
            if (current == null)
            {
                return false;
            }
            var (name, key) = _parts[_parts.Count - 1];
            var property = name != null ? current.GetType().GetProperty(name) : FindIndexer(current.GetType(), key);
            if (property == null || !property.CanWrite || !ValueConverter.TryConvert(value, property.PropertyType, out value))
            {
                return false;
            }
            if (name != null)
            {
                property.SetValue(current, value);
            }
            else
            {
                property.SetValue(current, value, new[] { IndexArgument(property, key) });
            }
            return true;
        }

        private bool TryStep(object current, (string Name, string Index) part, out object next)
        {
            next = null;
            try
            {
                if (part.Name != null)
                {
                    var property = current.GetType().GetProperty(part.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null)
                    {
                        return false;
                    }
                    LeafType = property.PropertyType;
                    next = property.GetValue(current);
                    return true;
                }
                if (current is Array array)
                {
                    next = array.GetValue(int.Parse(part.Index, CultureInfo.InvariantCulture));
                    return true;
                }
                var indexer = FindIndexer(current.GetType(), part.Index);
                if (indexer == null)
                {
                    return false;
                }
                LeafType = indexer.PropertyType;
                next = indexer.GetValue(current, new[] { IndexArgument(indexer, part.Index) });
                return true;
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }

        private static PropertyInfo FindIndexer(Type type, string key)
        {
            var indexers = type.GetProperties().Where(p => p.GetIndexParameters().Length == 1).ToList();
            return indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(string)
                    || (p.GetIndexParameters()[0].ParameterType == typeof(object)))
                ?? indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(int) && int.TryParse(key, out _));
        }

        private static object IndexArgument(PropertyInfo indexer, string key) =>
            indexer.GetIndexParameters()[0].ParameterType == typeof(int) ? (object)int.Parse(key, CultureInfo.InvariantCulture) : key;
    }
}
