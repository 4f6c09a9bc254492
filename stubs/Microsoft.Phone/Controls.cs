// Stand-in for the phone's controls, toolkit, navigation and shell (System.Windows.Controls, Microsoft.Phone.*): plain objects.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Returns true without moving focus, even when the control is disabled, unlike
        /// Silverlight, where Focus reports whether focus was actually taken.
        /// </summary>
        public bool Focus() => true;
    }

    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get => content;
            set { content = value; Adopt(value as FrameworkElement); }
        }
        internal override IEnumerable<FrameworkElement> Kids => content is FrameworkElement e ? new[] { e } : base.Kids;
    }

    public class UserControl : ContentControl { }
    public class Page : UserControl { }
    public class Frame : ContentControl { }

    public class UIElementCollection : Collection<FrameworkElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, FrameworkElement item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        internal override IEnumerable<FrameworkElement> Kids => Children;
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        public Brush CaretBrush { get; set; }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Button : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;
        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        internal static Action<Uri> Browser;
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
        internal override void OnClick()
        {
            base.OnClick();
            // TargetName is ignored and any NavigateUri goes to Browser, unlike the phone, where
            // only a target such as _blank opens the browser and other links navigate the frame.
            if (NavigateUri != null) Browser?.Invoke(NavigateUri);
        }
    }

    public class ItemsControl : Control
    {
        IEnumerable source;
        List<FrameworkElement> containers;
        public DataTemplate ItemTemplate { get; set; }
        public IEnumerable ItemsSource
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged old) old.CollectionChanged -= Changed;
                source = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += Changed;
                containers = null;
            }
        }
        void Changed(object sender, NotifyCollectionChangedEventArgs e) => containers = null;
        internal override IEnumerable<FrameworkElement> Kids => containers ??= (source ?? new object[0]).Cast<object>().Select(Container).ToList();
        FrameworkElement Container(object item)
        {
            if (!(item is FrameworkElement element))
            {
                // A plain data item with no ItemTemplate throws here, unlike Silverlight, which
                // shows the item's ToString text.
                element = (FrameworkElement)ItemTemplate.LoadContent();
                element.DataContext = item;
            }
            Adopt(element);
            return element;
        }
    }

    public class ListBox : ItemsControl { }
}

namespace Microsoft.Phone.Controls
{
    public class Pivot : ItemsControl
    {
        int selectedIndex;
        public int SelectedIndex
        {
            get => Math.Max(0, Math.Min(selectedIndex, Kids.Count() - 1));
            set => selectedIndex = value;
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class WrapPanel : Panel { }
    public class PerformanceProgressBar : ProgressBar { }
    public class GestureEventArgs : EventArgs { }

    public class GestureListener
    {
        internal FrameworkElement Owner;
        public event EventHandler<GestureEventArgs> Tap;
        internal void OnTap() => Tap?.Invoke(Owner, new GestureEventArgs());
    }

    public static class GestureService
    {
        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            value.Owner = (FrameworkElement)obj;
            value.Owner.Listener = value;
        }
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationFrame NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
    }

    public class PhoneApplicationFrame : Frame
    {
        readonly Stack<PhoneApplicationPage> backStack = new();
        public PhoneApplicationFrame() { Current = this; }
        internal static PhoneApplicationFrame Current;
        public UriMapper UriMapper { get; set; }
        public bool CanGoBack => backStack.Count > 0;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Navigation runs synchronously, so OnNavigatedFrom, Navigated, OnNavigatedTo and Loaded
        /// have all run before this returns, unlike the phone, where Navigate returns at once and
        /// the page arrives later.
        /// </summary>
        public bool Navigate(Uri source)
        {
            var assembly = Application.Current.GetType().Assembly;
            var xaml = XamlLoader.Read(assembly, UriMapper?.MapUri(source) ?? source);
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType((string)xaml.Root.Attribute(XamlLoader.X + "Class")));
            if (Content is PhoneApplicationPage current) backStack.Push(current);
            Show(page);
            return true;
        }

        public void GoBack() => Show(backStack.Pop());

        void Show(PhoneApplicationPage page)
        {
            // These arguments carry no Uri, Content or NavigationMode, unlike the phone's
            // NavigationEventArgs.
            var e = new NavigationEventArgs();
            (Content as PhoneApplicationPage)?.NavigatedFrom(e);
            page.NavigationService = this;
            Content = page;
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
            page.RaiseLoaded();
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }

    public class UriMapping
    {
        public Uri Uri { get; set; }
        public Uri MappedUri { get; set; }
    }

    public class UriMapper
    {
        public List<UriMapping> UriMappings { get; } = new();
        /// <summary>
        /// Only an exact match on the whole original string is mapped, unlike the phone's
        /// UriMapper, which also fills {name} placeholders from the incoming Uri.
        /// </summary>
        public Uri MapUri(Uri uri) => UriMappings.FirstOrDefault(m => m.Uri.OriginalString == uri.OriginalString)?.MappedUri ?? uri;
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarMenuItem : ApplicationBarIconButton { }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        internal void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void Activate() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void Deactivate() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}
