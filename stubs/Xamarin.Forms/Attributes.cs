// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the attributes the app and its Android head put on their types
// and assemblies, and ResourceDictionary.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    /// <summary>
    /// Names the property that XAML child elements without a property element go to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportEffectAttribute : Attribute
    {
        public ExportEffectAttribute(Type effectType, string uniqueName)
        {
            EffectType = effectType;
            UniqueName = uniqueName;
        }

        public Type EffectType { get; }
        public string UniqueName { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name)
        {
            ShortName = name;
        }

        public string ShortName { get; }
    }

    /// <summary>
    /// Keyed resources (converters, styles, templates) of an element or of the application.
    /// </summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        /// <summary>
        /// The getter looks only in this dictionary's own entries. Xamarin.Forms also searches
        /// MergedDictionaries, which this stub lacks.
        /// </summary>
        public object this[string index]
        {
            get => _items.TryGetValue(index, out var value) ? value
                : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set => _items[index] = value;
        }

        public int Count => _items.Count;

        public IEnumerable<string> Keys => _items.Keys;

        public void Add(string key, object value) => _items.Add(key, value);

        public bool ContainsKey(string key) => _items.ContainsKey(key);

        public bool TryGetValue(string key, out object value) => _items.TryGetValue(key, out value);

        public bool Remove(string key) => _items.Remove(key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
