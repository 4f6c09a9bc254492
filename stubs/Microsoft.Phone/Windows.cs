// Stand-in for the phone's Silverlight runtime (System.Windows): plain, non-visual objects, one-way bindings, the UI queue.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new();
        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;
        /// <summary>
        /// An unset property reads as null, unlike Silverlight, which returns the default value
        /// from its metadata.
        /// </summary>
        public object GetValue(DependencyProperty property) => values.TryGetValue(property, out var v) ? v : null;
        public void SetValue(DependencyProperty property, object value)
        {
            var old = GetValue(property);
            values[property] = value;
            // The callback gets empty arguments, unlike Silverlight, whose
            // DependencyPropertyChangedEventArgs carry OldValue, NewValue and Property.
            if (!Equals(old, value)) property.Metadata.Changed?.Invoke(this, new DependencyPropertyChangedEventArgs());
        }
    }

    public class DependencyProperty
    {
        internal PropertyMetadata Metadata;
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata metadata) =>
            new DependencyProperty { Metadata = metadata };
    }

    public class PropertyMetadata
    {
        internal Action<DependencyObject, DependencyPropertyChangedEventArgs> Changed;
        public PropertyMetadata(Action<DependencyObject, DependencyPropertyChangedEventArgs> changed) { Changed = changed; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs { }
    public class RoutedEventArgs : EventArgs { }
    public enum TextWrapping { NoWrap, Wrap }
    public class Style { }

    public class FrameworkElement : DependencyObject
    {
        object dataContext;
        bool hasDataContext;
        internal readonly List<(PropertyInfo Property, Binding Binding)> Bindings = new();
        internal readonly Dictionary<string, object> Names = new();
        internal GestureListener Listener;
        public string Name { get; set; }
        public FrameworkElement Parent { get; private set; }
        public ResourceDictionary Resources { get; } = new();
        public Style Style { get; set; }
        public double FontSize { get; set; }
        public event EventHandler<RoutedEventArgs> Loaded;
        public object DataContext
        {
            get => hasDataContext ? dataContext : Parent?.DataContext;
            set { dataContext = value; hasDataContext = true; Refresh(); }
        }
        internal virtual IEnumerable<FrameworkElement> Kids => Enumerable.Empty<FrameworkElement>();
        public object FindName(string name) => Names.TryGetValue(name, out var o) ? o : null;
        internal void Adopt(FrameworkElement child)
        {
            if (child == null) return;
            child.Parent = this;
            child.Refresh();
        }
        /// <summary>
        /// Bindings are pushed only when DataContext is set or the element is adopted; nothing
        /// listens for INotifyPropertyChanged, unlike Silverlight bindings, which update when the
        /// source raises PropertyChanged.
        /// </summary>
        internal void Refresh()
        {
            var source = DataContext;
            if (source != null)
                foreach (var (property, binding) in Bindings) property.SetValue(this, binding.Evaluate(source, property.PropertyType));
            foreach (var kid in Kids) kid.Refresh();
        }
        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        internal static readonly Dictionary<object, object> Theme = new();
        public new object this[object key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                var app = Application.Current?.Resources;
                return app != null && app != this ? app[key] : Theme.TryGetValue(key, out v) ? v : null;
            }
            set => base[key] = value;
        }
    }

    public class DataTemplate
    {
        internal XElement Xml;
        internal object Root;
        public DependencyObject LoadContent() => (DependencyObject)XamlLoader.Build(Xml, Root, new Dictionary<string, object>());
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new();
        public FrameworkElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public static void LoadComponent(object component, Uri resourceLocator) =>
            XamlLoader.Fill(component, XamlLoader.Read(component.GetType().Assembly, resourceLocator).Root, component,
                (component as FrameworkElement)?.Names ?? new Dictionary<string, object>());
        internal bool Handle(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new();
        public Dispatcher Dispatcher { get; } = new();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new();
        /// <summary>
        /// Queued actions run only when RunOne is called, and nothing is returned, unlike
        /// Silverlight, where BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action) => queue.Add(action);
        internal bool RunOne(int waitMs)
        {
            if (!queue.TryTake(out var action, waitMs)) return false;
            try { action(); }
            catch (Exception e) when (Application.Current?.Handle(e) == true) { }
            return true;
        }
        internal void Clear() { while (queue.TryTake(out _)) { } }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    class Binding
    {
        internal string Path = "";
        internal IValueConverter Converter;
        internal object Evaluate(object source, Type targetType)
        {
            foreach (var part in Path.Split('.').Where(p => p != ""))
                source = source?.GetType().GetProperty(part)?.GetValue(source);
            // The converter always gets a null parameter, unlike Silverlight, which passes the
            // binding's ConverterParameter.
            return Converter == null ? source : Converter.Convert(source, targetType, null, CultureInfo.CurrentCulture);
        }
    }
}

namespace System.Windows.Media
{
    public struct Color { }
    public class Brush { }
    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; }
    }
    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; }
    }
}

namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
namespace Microsoft.Phone.Info { public static class DeviceStatus { } }
