// Stand-in for the phone's XAML reader: builds a component's tree from the XAML embedded in the
// app assembly. Element types come from the presentation namespace or a clr-namespace; attributes
// set properties (strings converted), attached properties and events bound to the component's
// handlers; {StaticResource} and {Binding Path} are read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace PhoneStandIn
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "Microsoft.Phone.Controls",
        };

        private class Context
        {
            public object Component;
            public Dictionary<string, object> Scope = new Dictionary<string, object>();
            public ResourceDictionary Local = new ResourceDictionary();
            public object DataContext;
        }

        internal static XDocument Read(Assembly assembly, string path)
        {
            using (Stream s = assembly.GetManifestResourceStream(path))
                return s == null ? null : XDocument.Load(s);
        }

        /// <summary>The x:Class of the app's XAML at this path.</summary>
        internal static Type ClassOf(Assembly assembly, string path)
        {
            var cls = (string)Read(assembly, path)?.Root.Attribute(X + "Class");
            return cls == null ? null : assembly.GetType(cls);
        }

        internal static void LoadComponent(object component, string path)
        {
            XDocument doc = Read(component.GetType().Assembly, path) ?? throw new IOException("No XAML resource " + path);
            var ctx = new Context { Component = component };
            Apply(component, doc.Root, ctx);
            if (component is FrameworkElement fe) fe.NameScope = ctx.Scope;
        }

        internal static object CreateFromTemplate(XElement xaml, object component, object dataContext)
            => Create(xaml, new Context { Component = component, DataContext = dataContext });

        private static object Create(XElement el, Context ctx)
        {
            // Faults in the XAML come out of this loader as InvalidOperationException or the XML
            // and reflection calls' own exceptions, where the phone's loader reports them as
            // XamlParseException.
            Type type = ResolveType(el.Name) ?? throw new InvalidOperationException("Unknown XAML element " + el.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate { Xaml = el.Elements().First(), Component = ctx.Component };
            object obj = Activator.CreateInstance(type);
            Apply(obj, el, ctx);
            return obj;
        }

        private static void Apply(object obj, XElement el, Context ctx)
        {
            Type type = obj.GetType();
            foreach (XAttribute a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name == X + "Class" || a.Name == X + "Key") continue;
                if (a.Name == X + "Name")
                {
                    if (obj is FrameworkElement named) named.Name = a.Value;
                    ctx.Scope[a.Value] = obj;
                    continue;
                }
                string name = a.Name.LocalName;
                if (name.Contains('.'))
                {
                    string[] parts = name.Split('.');
                    XNamespace ns = a.Name.Namespace == XNamespace.None ? Presentation : a.Name.Namespace;
                    Type owner = ResolveType(ns + parts[0]);
                    var dp = owner?.GetField(parts[1] + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as DependencyProperty;
                    if (dp == null) throw new InvalidOperationException("Unknown attached property " + name);
                    ((DependencyObject)obj).SetValue(dp, Value(a.Value, dp.PropertyType, ctx));
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = ctx.Component.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidOperationException("No handler " + a.Value);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Component, handler));
                    continue;
                }
                PropertyInfo p = type.GetProperty(name) ?? throw new InvalidOperationException("Unknown property " + type.Name + "." + name);
                p.SetValue(obj, Value(a.Value, p.PropertyType, ctx));
            }

            string content = type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            foreach (XElement child in el.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    string prop = child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1);
                    PropertyInfo p = type.GetProperty(prop) ?? throw new InvalidOperationException("Unknown property element " + child.Name.LocalName);
                    object current = p.GetValue(obj);
                    if (current is ResourceDictionary || current is IList && !(p.PropertyType.IsAssignableFrom(ResolveType(child.Elements().First().Name))))
                        foreach (XElement item in child.Elements()) Add(obj, current, item, ctx);
                    else
                        p.SetValue(obj, Create(child.Elements().First(), ctx));
                    continue;
                }
                if (content == null) throw new InvalidOperationException(type.Name + " takes no content");
                PropertyInfo cp = type.GetProperty(content);
                object holder = cp.GetValue(obj);
                if (holder is IList) Add(obj, holder, child, ctx);
                else cp.SetValue(obj, Create(child, ctx));
            }
        }

        /// <summary>Adds an element to a collection or a keyed resource to a dictionary.</summary>
        private static void Add(object owner, object collection, XElement item, Context ctx)
        {
            object value = Create(item, ctx);
            if (value is Storyboard sb) sb.NameScopeOwner = ctx.Component as FrameworkElement;
            if (collection is ResourceDictionary dict)
            {
                string key = (string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name");
                dict[key] = value;
                ctx.Local[key] = value;
            }
            else ((IList)collection).Add(value);
        }

        private static object Value(string text, Type type, Context ctx)
        {
            if (text.StartsWith("{StaticResource "))
            {
                string key = text.Substring(16).TrimEnd('}').Trim();
                object found = ctx.Local[key] ?? Application.Current?.Resources[key];
                return found ?? throw new InvalidOperationException("No resource " + key);
            }
            if (text.StartsWith("{Binding"))
            {
                string path = text.Substring(8).TrimEnd('}').Trim();
                if (path.StartsWith("Path=")) path = path.Substring(5);
                // A {Binding} is read once, at load, from the data context's property, and no
                // binding is kept, so later changes to that property never reach the element; the
                // phone's binding follows the source and updates the target.
                if (ctx.DataContext == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
                object v = path.Length == 0 ? ctx.DataContext : ctx.DataContext.GetType().GetProperty(path)?.GetValue(ctx.DataContext);
                return type == typeof(string) ? v?.ToString() : v;
            }
            return ConvertValue(text, type);
        }

        /// <summary>Converts an attribute's text to the property's type.</summary>
        internal static object ConvertValue(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, inv);
            if (type == typeof(int)) return int.Parse(text, inv);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(Thickness))
            {
                double[] v = text.Split(',', ' ').Where(s => s.Length > 0).Select(s => double.Parse(s, inv)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Color)) return Colors.Parse(text);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush)) return new SolidColorBrush(Colors.Parse(text));
            if (type == typeof(FontFamily)) return new FontFamily(text);
            if (type == typeof(FontWeight)) return typeof(FontWeights).GetProperty(text).GetValue(null);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, inv);
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(text, inv));
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(text, inv));
            if (type == typeof(PropertyPath)) return new PropertyPath(text);
            // The type name is looked up only among the presentation namespaces, so a prefixed
            // name such as one of a clr-namespace is not resolved here, while the phone's XAML
            // parser resolves the prefix.
            if (type == typeof(Type)) return ResolveType(XName.Get(text, Presentation));
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return GridLength.Auto;
                if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(text, inv), GridUnitType.Pixel);
            }
            throw new InvalidOperationException("Cannot convert '" + text + "' to " + type.Name);
        }

        private static readonly Dictionary<XName, Type> types = new Dictionary<XName, Type>();

        /// <summary>The assemblies loaded beside the phone stand-in (one phone a load context).</summary>
        private static IEnumerable<Assembly> Assemblies
            => System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly).Assemblies
                .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();

        internal static Type ResolveType(XName name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out Type known)) return known;
                IEnumerable<string> namespaces = name.NamespaceName == Presentation
                    ? PresentationNamespaces
                    : new[] { name.NamespaceName.Substring(name.NamespaceName.IndexOf(':') + 1).Split(';')[0] };
                Type found = null;
                foreach (string ns in namespaces)
                {
                    found = Assemblies.Select(a => a.GetType(ns + "." + name.LocalName)).FirstOrDefault(t => t != null);
                    if (found != null) break;
                }
                return types[name] = found;
            }
        }
    }
}
