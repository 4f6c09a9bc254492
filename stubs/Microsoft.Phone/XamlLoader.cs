// Stand-in for the phone's XAML loader (Application.LoadComponent): builds objects from embedded .xaml with XLinq and reflection.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows
{
    static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] ContentProperties = { "Children", "Buttons", "UriMappings", "Content" };

        internal static XDocument Read(Assembly assembly, Uri uri)
        {
            // Resources are found by the last path segment only, so two pages with the same file
            // name in different folders give the same stream, unlike Silverlight, which uses the
            // full component path.
            using var stream = assembly.GetManifestResourceStream(uri.OriginalString.Split('/').Last());
            return stream == null ? null : XDocument.Load(stream);
        }

        internal static object Build(XElement e, object root, Dictionary<string, object> names)
        {
            if (e.Name.LocalName == "DataTemplate") return new DataTemplate { Xml = e.Elements().First(), Root = root };
            var o = Activator.CreateInstance(Resolve(e.Name));
            Fill(o, e, root, names);
            return o;
        }

        static Type Resolve(XName name)
        {
            var ns = name.NamespaceName;
            var namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : new[] { "System.Windows.Controls", "System.Windows" };
            return (from a in AppDomain.CurrentDomain.GetAssemblies()
                    from n in namespaces
                    let t = a.GetType(n + "." + name.LocalName)
                    where t != null
                    select t).First();
        }

        internal static void Fill(object o, XElement e, object root, Dictionary<string, object> names)
        {
            var type = o.GetType();
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name")
                {
                    names[a.Value] = o;
                    if (o is FrameworkElement named) named.Name = a.Value;
                }
                if (a.Name.Namespace != XNamespace.None) continue;
                var ev = type.GetEvent(a.Name.LocalName);
                var p = type.GetProperty(a.Name.LocalName);
                if (ev != null)
                    ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, root,
                        root.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)));
                else if (p == null) continue;
                else if (a.Value.StartsWith("{Binding")) ((FrameworkElement)o).Bindings.Add((p, ParseBinding(a.Value, root)));
                else p.SetValue(o, a.Value.StartsWith("{StaticResource") ? Resource(a.Value, root) : ConvertValue(a.Value, p.PropertyType));
            }
            foreach (var c in e.Elements())
            {
                var parts = c.Name.LocalName.Split('.');
                if (parts.Length == 1)
                {
                    var value = Build(c, root, names);
                    // The content property is the first of these fixed names that the type has,
                    // unlike XAML, which reads it from ContentPropertyAttribute.
                    var p = ContentProperties.Select(type.GetProperty).First(x => x != null);
                    if (p.GetValue(o) is IList list) list.Add(value);
                    else p.SetValue(o, value);
                    continue;
                }
                var values = c.Elements().Select(k => (Key: (string)k.Attribute(X + "Key"), Value: Build(k, root, names))).ToList();
                var property = type.GetProperty(parts[1]);
                if (property == null)
                    Resolve(c.Name.Namespace + parts[0]).GetMethod("Set" + parts[1]).Invoke(null, new[] { o, values[0].Value });
                else if (property.GetValue(o) is IDictionary dictionary) values.ForEach(v => dictionary[v.Key] = v.Value);
                else if (property.GetValue(o) is IList list) values.ForEach(v => list.Add(v.Value));
                else property.SetValue(o, values[0].Value);
            }
        }

        static Binding ParseBinding(string text, object root)
        {
            var binding = new Binding();
            // Only a path and a Converter resource are read, unlike Silverlight's Binding, which
            // also takes settings such as Mode, ElementName and ConverterParameter.
            foreach (var part in text.Substring(8, text.Length - 9).Split(',').Select(s => s.Trim()))
                if (part.StartsWith("Converter=")) binding.Converter = (IValueConverter)Resource(part.Substring(10), root);
                else if (part != "") binding.Path = part.StartsWith("Path=") ? part.Substring(5) : part;
            return binding;
        }

        static object Resource(string text, object root)
        {
            var key = text.Trim('{', '}').Substring(14).Trim();
            return root is FrameworkElement element ? element.Resources[key] : Application.Current.Resources[key];
        }

        static object ConvertValue(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.Parse(type, text)
                : type == typeof(Uri) ? new Uri(text, UriKind.RelativeOrAbsolute)
                : type == typeof(string) || type == typeof(object) ? text
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
