// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml): Extensions.LoadFromXaml and the loader that builds a page's
// element tree from its embedded .xaml at run time (types by xmlns, attribute values, attached properties, property
// elements, content properties, resources, markup extensions, event handlers, names, deferred templates).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        private static readonly Dictionary<Assembly, Dictionary<string, string>> XamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();

        /// <summary>
        /// Builds view's content from the embedded .xaml whose x:Class is callingType.
        /// </summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            Dictionary<string, string> byClass;
            lock (XamlByClass)
            {
                if (!XamlByClass.TryGetValue(callingType.Assembly, out byClass))
                {
                    byClass = new Dictionary<string, string>();
                    foreach (var name in callingType.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var reader = new StreamReader(callingType.Assembly.GetManifestResourceStream(name)))
                        {
                            var text = reader.ReadToEnd();
                            var root = XDocument.Parse(text).Root;
                            var xClass = (string)root.Attribute(XamlLoader.X + "Class");
                            if (xClass != null)
                            {
                                byClass[xClass] = text;
                            }
                        }
                    }
                    XamlByClass[callingType.Assembly] = byClass;
                }
            }
            if (!byClass.TryGetValue(callingType.FullName, out var xaml))
            {
                throw new InvalidOperationException($"No embedded .xaml has x:Class=\"{callingType.FullName}\"");
            }
            new XamlLoader(view, callingType.Assembly, null, new List<object>()).LoadRoot(XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root);
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";
        private static readonly XNamespace Toolkit = "http://xamarin.com/schemas/2020/toolkit";
        private static readonly XNamespace Compatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private static readonly object Skip = new object();
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        private readonly object _root;
        private readonly Assembly _assembly;
        private readonly INameScope _outerScope;
        private readonly INameScope _scope = new NameScope();
        private readonly List<object> _ancestors;
        private HashSet<XNamespace> _ignored = new HashSet<XNamespace>();

        /// <param name="ancestors">Objects enclosing what is loaded, outermost first (for StaticResource).</param>
        public XamlLoader(object root, Assembly assembly, INameScope outerScope, List<object> ancestors)
        {
            _root = root;
            _assembly = assembly;
            _outerScope = outerScope;
            _ancestors = ancestors;
        }

        public void LoadRoot(XElement element)
        {
            _ignored = new HashSet<XNamespace>(((string)element.Attribute(Compatibility + "Ignorable") ?? "")
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => element.GetNamespaceOfPrefix(p)).Where(n => n != null));
            if (_root is BindableObject bindable)
            {
                NameScope.SetNameScope(bindable, _scope);
            }
            Fill(_root, element);
        }

        #region Elements

        /// <summary>
        /// Makes the value an element stands for.
        /// </summary>
        private object Create(XElement element)
        {
            var name = element.Name.LocalName;
            if (element.Name.Namespace == Forms && name == "DataTemplate")
            {
                var content = element.Elements().FirstOrDefault();
                var ancestors = new List<object>(_ancestors);
                return new DataTemplate(() =>
                {
                    var loader = new XamlLoader(_root, _assembly, _outerScope ?? _scope, ancestors) { _ignored = _ignored };
                    var created = content == null ? null : loader.Create(content);
                    if (created is BindableObject bindable)
                    {
                        NameScope.SetNameScope(bindable, loader._scope);
                    }
                    return created;
                });
            }
            if (element.Name.Namespace == Forms && name == "OnPlatform")
            {
                // This always takes the Android value or Default, whatever the running platform,
                // and never reads On child elements. Xamarin.Forms picks by
                // Device.RuntimePlatform.
                var value = (string)element.Attribute("Android") ?? (string)element.Attribute("Default");
                return value == null ? Skip : ValueConverter.FromString(value, XType((string)element.Attribute(X + "TypeArguments")));
            }
            var type = ResolveType(element.Name, element);
            // x:Arguments and x:FactoryMethod are never read, because Fill skips the x namespace;
            // Xamarin.Forms can build objects from them.
            var instance = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : Construct(type, element);
            Fill(instance, element);
            return instance;
        }

        /// <summary>
        /// A type without a parameterless constructor (Style): its constructor's parameters come from the attributes of
        /// the same name (TargetType="Label" names a type as an element would).
        /// </summary>
        private object Construct(Type type, XElement element)
        {
            var constructor = type.GetConstructors().First();
            return constructor.Invoke(constructor.GetParameters().Select(p =>
            {
                var text = (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
                    ?? throw Error(element, $"{type.Name} needs {p.Name}");
                var colon = text.IndexOf(':');
                return p.ParameterType == typeof(Type)
                    ? ResolveType((colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(text.Substring(0, colon))) + text.Substring(colon + 1), element)
                    : ValueConverter.FromString(text, p.ParameterType);
            }).ToArray());
        }

        /// <summary>
        /// Applies an element's attributes and children to target.
        /// </summary>
        private void Fill(object target, XElement element)
        {
            var name = (string)element.Attribute(X + "Name");
            if (name != null)
            {
                _scope.RegisterName(name, target);
                if (target is Element named && named.StyleId == null)
                {
                    named.StyleId = name;
                }
            }
            _ancestors.Add(target);
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X
                && a.Name.Namespace != Compatibility && !_ignored.Contains(a.Name.Namespace)))
            {
                SetAttribute(target, element, attribute);
            }
            var content = new List<XElement>();
            foreach (var child in element.Elements().Where(c => !_ignored.Contains(c.Name.Namespace)))
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    SetPropertyElement(target, child);
                }
                else
                {
                    content.Add(child);
                }
            }
            if (content.Count > 0)
            {
                if (target is ResourceDictionary dictionary)
                {
                    content.ForEach(c => AddResource(dictionary, c));
                }
                else
                {
                    var property = ContentPropertyName(target.GetType());
                    if (property == null)
                    {
                        throw Error(element, $"{target.GetType()} has no content property");
                    }
                    SetMember(target, target.GetType(), property, content, element);
                }
            }
            _ancestors.RemoveAt(_ancestors.Count - 1);
        }

        private void AddResource(ResourceDictionary dictionary, XElement child)
        {
            // Xamarin.Forms also accepts a Style without x:Key as an implicit style keyed by its
            // TargetType; here any entry without a key is an error.
            var key = (string)child.Attribute(X + "Key") ?? throw Error(child, "resource without x:Key");
            dictionary[key] = Create(child);
        }

        private void SetPropertyElement(object target, XElement child)
        {
            var parts = child.Name.LocalName.Split('.');
            var owner = ResolveType(child.Name.Namespace + parts[0], child);
            var targetType = owner.IsInstanceOfType(target) ? target.GetType() : owner;
            SetMember(target, targetType, parts[1], child.Elements().ToList(), child);
        }

        /// <summary>
        /// Gives a property (of target, or attached from owner) the values of child elements: one value is set, several
        /// (or a collection property) are added, keyed ones go to a resource dictionary.
        /// </summary>
        private void SetMember(object target, Type owner, string name, List<XElement> children, XElement context)
        {
            var property = FindProperty(owner, name);
            if (property?.PropertyType == typeof(ResourceDictionary) && !(children.Count == 1 && children[0].Name == Forms + "ResourceDictionary"))
            {
                var dictionary = (ResourceDictionary)property.GetValue(target);
                _ancestors.Add(dictionary);
                children.ForEach(c => AddResource(dictionary, c));
                _ancestors.RemoveAt(_ancestors.Count - 1);
                return;
            }
            var collection = property != null && property.GetIndexParameters().Length == 0 && typeof(IEnumerable).IsAssignableFrom(property.PropertyType)
                && property.PropertyType != typeof(string) ? property.GetValue(target) : null;
            foreach (var child in children)
            {
                var value = Create(child);
                if (value == Skip)
                {
                    continue;
                }
                if (collection != null && (children.Count > 1 || !property.PropertyType.IsInstanceOfType(value) || !property.CanWrite))
                {
                    collection.GetType().GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == 1).Invoke(collection, new[] { value });
                }
                else
                {
                    Assign(target, owner, name, value, context);
                }
            }
        }

        #endregion

        #region Attributes and values

        private void SetAttribute(object target, XElement element, XAttribute attribute)
        {
            var local = attribute.Name.LocalName;
            var dot = local.IndexOf('.');
            Type owner = target.GetType();
            if (dot > 0)
            {
                var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                owner = ResolveType(ns + local.Substring(0, dot), element);
                local = local.Substring(dot + 1);
            }
            else
            {
                var handler = owner.GetEvent(local);
                if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, _root, FindMethod(_root.GetType(), attribute.Value)));
                    return;
                }
            }
            var property = BindableProperty(owner, local) == null ? FindProperty(owner, local) : null;
            var type = BindableProperty(owner, local)?.ReturnType ?? (property != null && property.CanWrite ? property.PropertyType : null);
            // An attribute that names no bindable or writable property is dropped here; the
            // Xamarin.Forms loader raises XamlParseException for it.
            if (type == null)
            {
                return;
            }
            object value;
            try
            {
                value = Value(attribute.Value, type, element);
            }
            catch (FormatException e)
            {
                throw Error(element, e.Message);
            }
            if (value != Skip)
            {
                Assign(target, owner, local, value, element);
            }
        }

        /// <summary>
        /// Sets a property to a value: a binding is bound, anything else converted to the property's type; unknown
        /// properties are skipped as the page files carry some that no control has.
        /// </summary>
        private void Assign(object target, Type owner, string name, object value, XElement context)
        {
            var bindableProperty = BindableProperty(owner, name);
            if (bindableProperty != null && target is BindableObject bindable)
            {
                if (value is BindingBase binding)
                {
                    bindable.SetBinding(bindableProperty, binding);
                }
                else if (ValueConverter.TryConvert(value, bindableProperty.ReturnType, out var converted))
                {
                    bindable.SetValue(bindableProperty, converted);
                }
                return;
            }
            var property = FindProperty(owner, name);
            if (property != null && property.CanWrite && !(value is BindingBase) && ValueConverter.TryConvert(value, property.PropertyType, out var result))
            {
                property.SetValue(target, result);
            }
        }

        /// <summary>
        /// The value of attribute text: a markup extension, an escaped "{}" text, or text converted to type.
        /// </summary>
        private object Value(string text, Type type, XElement context)
        {
            if (text.StartsWith("{}"))
            {
                return text.Substring(2);
            }
            return text.StartsWith("{") ? Markup(text, type, context) : ValueConverter.FromString(text, type);
        }

        private object Markup(string text, Type type, XElement context)
        {
            var body = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            var nameEnd = body.IndexOfAny(new[] { ' ', ',' });
            var name = nameEnd < 0 ? body : body.Substring(0, nameEnd);
            var positional = new List<string>();
            var named = new Dictionary<string, string>();
            foreach (var argument in SplitArguments(nameEnd < 0 ? "" : body.Substring(nameEnd)))
            {
                var equals = TopLevelIndex(argument, '=');
                if (equals < 0)
                {
                    positional.Add(argument);
                }
                else
                {
                    named[argument.Substring(0, equals).Trim()] = argument.Substring(equals + 1).Trim();
                }
            }
            string Arg(string key) => Unquote(named.TryGetValue(key, out var v) ? v : positional.FirstOrDefault());
            switch (name)
            {
                case "StaticResource":
                    return FindResource(Arg("Key"));
                case "x:Reference":
                    return FindName(Arg("Name")) ?? throw Error(context, $"x:Reference {Arg("Name")} not found");
                case "OnPlatform":
                case "OnIdiom":
                    // OnPlatform answers as on Android and OnIdiom as on a phone, whatever the
                    // device; Xamarin.Forms decides from the running platform and idiom.
                    var choice = name == "OnPlatform" ? Arg2(named, "Android", "Default") : Arg2(named, "Phone", "Default");
                    return choice == null ? Skip : ArgumentValue(choice, type, context);
                case "Binding":
                    var binding = new Binding(Arg("Path") ?? Binding.SelfPath);
                    named.Remove("Path");
                    SetArguments(binding, named, context);
                    return binding;
            }
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(name.Substring(0, colon));
            var local = name.Substring(colon + 1);
            // An x: prefix maps to no CLR namespace in TryResolveType, so x:Static, x:Type, x:Null
            // and x:Array end in an error here, though Xamarin.Forms supplies them.
            var extensionType = TryResolveType(ns + (local + "Extension")) ?? ResolveType(ns + local, context);
            var extension = Activator.CreateInstance(extensionType);
            if (positional.Count > 0)
            {
                named[ContentPropertyName(extensionType) ?? throw Error(context, $"{extensionType} takes no positional argument")] = positional[0];
            }
            SetArguments(extension, named, context);
            // ProvideValue gets a null service provider, so an extension that asks for services
            // fails here. Xamarin.Forms passes a provider with the target object, property and
            // name scopes.
            return extension is IMarkupExtension markup ? markup.ProvideValue(null) : extension;
        }

        private void SetArguments(object target, Dictionary<string, string> named, XElement context)
        {
            foreach (var pair in named)
            {
                var property = FindProperty(target.GetType(), pair.Key) ?? throw Error(context, $"{target.GetType()} has no {pair.Key}");
                var value = ArgumentValue(pair.Value, property.PropertyType, context);
                if (value != Skip)
                {
                    property.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// A markup extension's argument: quoted text is taken as it stands, anything else may be a nested extension.
        /// </summary>
        private object ArgumentValue(string raw, Type type, XElement context)
        {
            var text = Unquote(raw);
            return text != raw ? ValueConverter.FromString(text, type) : Value(raw, type, context);
        }

        private static string Arg2(Dictionary<string, string> named, string first, string second) =>
            named.TryGetValue(first, out var value) || named.TryGetValue(second, out value) ? value : null;

        /// <summary>
        /// Splits "a, b={c, d}, e='f, g'" at its top-level commas.
        /// </summary>
        private static IEnumerable<string> SplitArguments(string text)
        {
            var start = 0;
            int split;
            while ((split = TopLevelIndex(text.Substring(start), ',')) >= 0)
            {
                var part = text.Substring(start, split).Trim();
                if (part.Length > 0)
                {
                    yield return part;
                }
                start += split + 1;
            }
            if (text.Substring(start).Trim().Length > 0)
            {
                yield return text.Substring(start).Trim();
            }
        }

        private static int TopLevelIndex(string text, char wanted)
        {
            var depth = 0;
            char quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (c == wanted && depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Unquote(string text)
        {
            var value = text.Trim();
            return value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0]
                ? value.Substring(1, value.Length - 2) : value;
        }

        #endregion

        #region Lookups

        /// <summary>
        /// StaticResource: the enclosing objects' resources, innermost first, then the application's; a missing key
        /// leaves the property alone.
        /// </summary>
        private object FindResource(string key)
        {
            for (var i = _ancestors.Count - 1; i >= 0; i--)
            {
                var resources = _ancestors[i] as ResourceDictionary ?? (_ancestors[i] as VisualElement)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            // Xamarin.Forms instead throws XamlParseException when no dictionary holds the key.
            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var found) ? found : Skip;
        }

        private object FindName(string name) => _scope.FindByName(name) ?? _outerScope?.FindByName(name);

        private static BindableProperty BindableProperty(Type owner, string name) =>
            owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        /// <summary>
        /// The most derived public instance property of that name (a "new" property hides the base one).
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var method = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    return method;
                }
            }
            throw new MissingMethodException(type.FullName, name);
        }

        private static string ContentPropertyName(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        private static Type XType(string name)
        {
            // Only these four x: types are known. Others, such as x:Single or x:Int64, give
            // object, so FromString keeps the raw text, where Xamarin.Forms converts to them.
            switch (name)
            {
                case "x:Boolean": return typeof(bool);
                case "x:Int32": return typeof(int);
                case "x:Double": return typeof(double);
                case "x:String": return typeof(string);
                default: return typeof(object);
            }
        }

        private Type ResolveType(XName name, XElement context) =>
            TryResolveType(name) ?? throw Error(context, $"type {name.LocalName} not found in {name.NamespaceName}");

        /// <summary>
        /// A type by xmlns: the Forms namespace, the toolkit's, or clr-namespace:NS (the assembly= part is ignored: any
        /// loaded assembly, or one the app references, may hold it).
        /// </summary>
        private Type TryResolveType(XName name)
        {
            var ns = name.NamespaceName;
            // The toolkit xmlns maps to this one CLR namespace only. In the community toolkit it
            // spans several namespaces, such as its behaviors, converters and views, so their
            // types are not found through it here.
            var clrNamespace = ns == Forms.NamespaceName ? "Xamarin.Forms"
                : ns == Toolkit.NamespaceName ? "Xamarin.CommunityToolkit.Effects"
                : ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0].Trim() : null;
            if (clrNamespace == null)
            {
                return null;
            }
            var fullName = clrNamespace + "." + name.LocalName;
            lock (Types)
            {
                if (!Types.TryGetValue(fullName, out var type))
                {
                    type = FindLoaded(fullName) ?? (LoadReferences(_assembly, new HashSet<string>()) ? FindLoaded(fullName) : null)
                        ?? LoadNamed(ns == Toolkit.NamespaceName ? "Xamarin.CommunityToolkit" : AssemblyPart(ns))?.GetType(fullName);
                    Types[fullName] = type;
                }
                return type;
            }
        }

        /// <summary>
        /// The assembly= part of a clr-namespace xmlns: an assembly the XAML names but the compiled code may not reference.
        /// </summary>
        private static string AssemblyPart(string ns) =>
            ns.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);

        private static Assembly LoadNamed(string assemblyName)
        {
            try
            {
                return assemblyName == null ? null : Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static Type FindLoaded(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        private static bool LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var reference in assembly.GetReferencedAssemblies().Where(r => seen.Add(r.Name)))
            {
                try
                {
                    LoadReferences(Assembly.Load(reference), seen);
                }
                catch (IOException)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Errors here are InvalidOperationException with line and position in the message;
        /// Xamarin.Forms throws XamlParseException, which carries the position as an IXmlLineInfo.
        /// </summary>
        private static Exception Error(XElement element, string message)
        {
            var line = (IXmlLineInfo)element;
            return new InvalidOperationException($"XAML {line.LineNumber}:{line.LinePosition}: {message}");
        }

        #endregion
    }
}
