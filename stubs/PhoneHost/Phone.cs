// Stand-in for the phone: starts an app as the phone does, runs its UI queue and shows its screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

public class Phone
{
    readonly PhoneApplicationFrame frame;
    readonly int quietMs;
    readonly List<Uri> browsed = new();
    public bool Closed { get; private set; }

    public Phone(Assembly app, string storage, bool activated, int quietMs = 1000)
    {
        this.quietMs = quietMs;
        Deployment.Current.Dispatcher.Clear();
        Directory.CreateDirectory(storage);
        IsolatedStorageSettings.ApplicationSettings.Open(storage);
        ResourceDictionary.Theme["PhoneForegroundBrush"] = new SolidColorBrush(new Color());
        // A tapped HyperlinkButton hands its URI to this list instead of starting the web browser
        // as a real phone does. Screen prints each entry, and Tap clears the list first, so only
        // links opened by the latest tap appear.
        HyperlinkButton.Browser = browsed.Add;
        Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
        frame = PhoneApplicationFrame.Current;
        if (activated) PhoneApplicationService.Current.Activate();
        else PhoneApplicationService.Current.Launch();
        var task = XDocument.Load(app.GetManifestResourceStream("WMAppManifest.xml")).Descendants().First(e => e.Name.LocalName == "DefaultTask");
        Open("/" + (string)task.Attribute("NavigationPage"));
    }

    PhoneApplicationPage Page => (PhoneApplicationPage)frame.Content;

    void Run()
    {
        while (Deployment.Current.Dispatcher.RunOne(quietMs)) { }
    }

    public string WaitFor(string text, bool shown = true)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (Screen.Contains(text) != shown)
            if (DateTime.Now > end) throw new TimeoutException($"waiting for '{text}' {(shown ? "shown" : "gone")}:\n{Screen}");
            else Deployment.Current.Dispatcher.RunOne(50);
        return Screen;
    }

    public bool Tap(string text)
    {
        browsed.Clear();
        var targets = Targets(Page, null).ToList();
        if (Page.ApplicationBar is ApplicationBar bar)
            foreach (ApplicationBarIconButton b in bar.Buttons.Cast<object>().Concat(bar.MenuItems.Cast<object>()))
                targets.Add((b.Text, () => { if (b.IsEnabled) b.OnClick(); }));
        var tap = targets.FirstOrDefault(t => t.Text == text).Tap ?? targets.FirstOrDefault(t => t.Text?.Contains(text) == true).Tap;
        tap?.Invoke();
        Run();
        return tap != null;
    }

    public void Type(string name, string text)
    {
        var e = All(Page).First(x => x.Name == name);
        if (e is PasswordBox p) p.Password = text;
        else ((TextBox)e).Text = text;
        Run();
    }

    public void Back()
    {
        if (frame.CanGoBack) frame.GoBack();
        else
        {
            PhoneApplicationService.Current.Close();
            Closed = true;
        }
        Run();
    }

    public void Open(string uri)
    {
        frame.Navigate(new Uri(uri, UriKind.Relative));
        Run();
    }

    public void Deactivate()
    {
        PhoneApplicationService.Current.Deactivate();
        Run();
        // Unlike a real phone, which keeps a deactivated app so it can resume, the host ends here;
        // resuming takes a new Phone built with activated set to true.
        Closed = true;
    }

    public string Screen
    {
        get
        {
            var sb = new StringBuilder();
            Render(Page, sb, "");
            if (Page.ApplicationBar is ApplicationBar bar)
                sb.AppendLine("app bar: " + string.Join(" ", bar.Buttons.Cast<ApplicationBarIconButton>().Select(Label))
                    + " menu: " + string.Join(" ", bar.MenuItems.Cast<ApplicationBarIconButton>().Select(Label)));
            foreach (var uri in browsed) sb.AppendLine("the browser opens " + uri);
            return sb.ToString();
        }
    }

    static string Label(ApplicationBarIconButton b) => "[" + b.Text + (b.IsEnabled ? "]" : " (disabled)]");

    static string Line(FrameworkElement e) => e switch
    {
        TextBlock t => t.Text?.TrimEnd(),
        TextBox t => $"[{t.Name}: {t.Text}]",
        PasswordBox p => $"[{p.Name}: {new string('*', p.Password.Length)}]",
        CheckBox c => (c.IsChecked == true ? "[x] " : "[ ] ") + c.Content,
        HyperlinkButton h => $"<{h.NavigateUri}>",
        ButtonBase b => $"<{b.Content}>" + (b.IsEnabled ? "" : " (disabled)"),
        Image i => "image " + (i.Source as BitmapImage)?.UriSource,
        ProgressBar p => p.IsIndeterminate ? "(working...)" : null,
        WrapPanel w => string.Join(" ", w.Children.Select(Line)),
        Pivot p => string.Join(" | ", p.Kids.Select((k, i) => i == p.SelectedIndex ? $"*{((PivotItem)k).Header}*" : $"{((PivotItem)k).Header}")),
        _ => null
    };

    static void Render(FrameworkElement e, StringBuilder sb, string indent)
    {
        if (Line(e) is string line) sb.AppendLine(indent + line);
        if (e is ItemsControl && !(e is Pivot)) indent += "  ";
        if (!(e is WrapPanel)) foreach (var k in Visible(e)) Render(k, sb, indent);
    }

    static IEnumerable<FrameworkElement> Visible(FrameworkElement e) => e is Pivot p ? p.Kids.Skip(p.SelectedIndex).Take(1) : e.Kids;

    static IEnumerable<FrameworkElement> All(FrameworkElement e) => Visible(e).SelectMany(All).Prepend(e);

    static IEnumerable<(string Text, Action Tap)> Targets(FrameworkElement e, Action tap)
    {
        if (e is Pivot p)
            foreach (var (item, i) in p.Kids.Select((k, i) => ((PivotItem)k, i)))
                yield return ($"{item.Header}", () => p.SelectedIndex = i);
        if (e is ButtonBase b) tap = b.IsEnabled ? b.OnClick : null;
        if (e.Listener != null) tap = e.Listener.OnTap;
        if (tap != null)
        {
            yield return (e.Name, tap);
            yield return ((e as TextBlock)?.Text?.Trim() ?? ((e as ContentControl)?.Content as string)?.Trim(), tap);
        }
        foreach (var k in Visible(e))
            foreach (var t in Targets(k, tap)) yield return t;
    }
}
