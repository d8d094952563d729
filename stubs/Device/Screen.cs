// The device's screen as text: what the top page holds, and the finger that taps, types and swipes on it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

public static class Screen
{
    /// <summary>The page the user sees: the top popup, else the top modal page, else the shell's current page.</summary>
    static Page Top =>
        (Page)PopupNavigation.Instance.PopupStack.LastOrDefault()
        ?? Application.Current.MainPage?.Navigation.ModalStack.LastOrDefault()
        ?? (Application.Current.MainPage as Shell)?.CurrentPage
        ?? Application.Current.MainPage;

    static IEnumerable<Element> Walk(Element e)
    {
        yield return e;
        IEnumerable<Element> children = ((IElementController)e).LogicalChildren;
        if (e is SfListView list && list.SwipeView != null)
            children = children.Append(list.SwipeView);
        foreach (var child in children)
            foreach (var d in Walk(child))
                yield return d;
    }

    /// <summary>What the screen shows in order; a list's rows are printed by the list.</summary>
    static IEnumerable<Element> Visible(Element e)
    {
        yield return e;
        if (e is SfListView || e is ListView || !Shown(e))
            yield break;
        foreach (var child in ((IElementController)e).LogicalChildren)
            foreach (var d in Visible(child))
                yield return d;
    }

    static bool Shown(Element e) => !(e is VisualElement v) || (v.IsVisible && (v.Parent == null || Shown(v.Parent)));

    static string Text(Element e) => e switch
    {
        Label l => l.FormattedText?.ToString() ?? l.Text,
        Button b => b.Text,
        RadioButton r => r.Content?.ToString(),
        _ => null,
    };

    /// <summary>One row's texts, in order.</summary>
    static string Row(View row) => string.Join(" | ", Walk(row).Where(Shown).Select(Text).Where(t => !string.IsNullOrWhiteSpace(t)));

    static IEnumerable<(object item, View view)> Rows(ListView list)
    {
        var groups = list.IsGroupingEnabled ? list.ItemsSource?.Cast<IEnumerable>() : new[] { list.ItemsSource };
        foreach (var group in groups ?? Enumerable.Empty<IEnumerable>())
            foreach (var item in group ?? new object[0])
            {
                var template = list.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, list) : list.ItemTemplate;
                var cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
                cell.BindingContext = item;
                yield return (item, cell is ViewCell vc ? vc.View : new Label { Text = (cell as TextCell)?.Text + " " + (cell as TextCell)?.Detail });
            }
    }

    public static string Print(AlertArguments alert, PromptArguments prompt)
    {
        var shell = Application.Current.MainPage as Shell;
        var top = Top;
        var s = new StringBuilder();
        s.AppendLine("==== " + (shell != null ? $"{shell.CurrentState?.Location} [{string.Join(" ", shell.FlyoutHeader)}]" : top?.GetType().Name));
        if (shell != null)
            s.AppendLine("tabs: " + string.Join("  ", Syvatec.Forms.Views.Flyout.TabBars.Items.Select((t, i) => t.Title + (Syvatec.Forms.Views.ShellBadge.Badges.TryGetValue(i, out var b) && b != "" ? $"({b})" : ""))));
        if (shell != null)
            s.AppendLine("menu: " + string.Join(", ", shell.Items.Where(i => !(i is TabBar)).Select(i => i.Title)));
        s.AppendLine($"page: {top?.GetType().Name} {top?.Title}" + (Android.OS.PowerManager.ScreenOn ? "" : "  (screen off)"));
        if (top is ContentPage content && content.Content is StackLayout splash && splash.Children.OfType<ActivityIndicator>().Any())
            s.AppendLine("  (loading)");
        if (SearchBox is SearchHandler search)
            s.AppendLine($"  {Name(search)}: [{search.Query}]");
        foreach (var e in Visible(top).Where(Shown))
        {
            var name = Name(e) == null ? "" : Name(e) + ": ";
            switch (e)
            {
                case Entry entry: s.AppendLine($"  {name}[{entry.Text ?? entry.Placeholder}]"); break;
                case Syncfusion.XForms.TextInputLayout.SfTextInputLayout layout when layout.HasError: s.AppendLine($"  ! {layout.ErrorText}"); break;
                case ProgressBar bar when bar.GetType() == typeof(ProgressBar): s.AppendLine($"  {name}[{bar.Progress:P0}]"); break;
                case Picker picker: s.AppendLine($"  {name}<{picker.SelectedItem}> of {string.Join(", ", picker.Items)}"); break;
                case ListView list:
                    object group = null;
                    foreach (var (item, view) in Rows(list))
                    {
                        var key = list.IsGroupingEnabled ? list.ItemsSource.Cast<IEnumerable>().First(g => g.Cast<object>().Contains(item)) : null;
                        if (key != group && ((group = key) is System.Linq.IGrouping<string, object> || key?.GetType().GetProperty("Key") != null))
                            s.AppendLine("  # " + key.GetType().GetProperty("Key").GetValue(key));
                        s.AppendLine("  - " + Row(view));
                    }
                    break;
                case SfListView list:
                    foreach (var row in Walk(list).OfType<StackLayout>().First().Children)
                        s.AppendLine("  - " + Row(row) + (row.BindingContext == list.SwipedItem && list.SwipeView != null ? "  << (tap action)" : ""));
                    break;
                default:
                    var text = Text(e);
                    if (!string.IsNullOrWhiteSpace(text))
                        s.AppendLine("  " + name + (e is Button || e is RadioButton ? $"[{text}]" : text));
                    break;
            }
        }
        if (prompt != null)
            s.AppendLine($"PROMPT {prompt.Title}: {prompt.Message}  (answer TEXT)");
        if (alert != null)
            s.AppendLine($"ALERT {alert.Title}: {alert.Message}  [{alert.Accept}] [{alert.Cancel}]  (yes, no)");
        foreach (var toast in Android.Widget.Toast.Shown)
            s.AppendLine("toast: " + toast);
        Android.Widget.Toast.Shown.Clear();
        foreach (var notification in Android.App.NotificationManager.Posted)
            s.AppendLine($"notification: {notification.Title}: {notification.Text}");
        Android.App.NotificationManager.Posted.Clear();
        foreach (var intent in Android.App.Activity.Started)
            s.AppendLine($"activity: {intent.Action} {intent.Data}");
        Android.App.Activity.Started.Clear();
        foreach (var size in Android.Content.PM.PackageInstaller.Committed)
            s.AppendLine($"package installer: installing a package of {size} bytes");
        Android.Content.PM.PackageInstaller.Committed.Clear();
        if (Plugin.SimpleAudioPlayer.SimpleAudioPlayer.LastPlayed is string sound)
{ s.AppendLine("sound: " + sound); Plugin.SimpleAudioPlayer.SimpleAudioPlayer.LastPlayed = null; }
        return s.ToString();
    }

    /// <summary>The device's state: its settings, folders, screen and the app's theme.</summary>
    public static string DeviceState()
    {
        var activity = LantaVel.Droid.MainActivity.Current;
        return string.Join("\n", $"Android {Xamarin.Essentials.DeviceInfo.VersionString}, sdk_int={(int)Android.OS.Build.VERSION.SdkInt}, "
                + $"android_id={Android.Provider.Settings.Secure.GetString(activity.ContentResolver, "android_id")}, "
                + $"install_non_market_apps={Android.Provider.Settings.Global.GetInt(activity.ContentResolver, "install_non_market_apps", 0)}, "
                + $"can_request_package_installs={activity.PackageManager.CanRequestPackageInstalls()}, heap_mb={Java.Lang.Runtime.GetRuntime().TotalMemory() >> 20}",
            "Downloads: " + Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath,
            "app's Downloads: " + activity.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath,
            "cache: " + Xamarin.Essentials.FileSystem.CacheDirectory,
            $"screen {(Android.OS.PowerManager.ScreenOn ? "on" : "off")}, theme {Application.Current.RequestedTheme}");
    }

    /// <summary>An entry's name: its x:Name, else the hint of the input layout around it.</summary>
    static string Name(Element e) =>
        !string.IsNullOrEmpty(e.StyleId) && e.StyleId != e.GetType().Name ? e.StyleId
        : e is Entry && e.Parent?.Parent is Syncfusion.XForms.TextInputLayout.SfTextInputLayout layout ? layout.Hint : null;

    /// <summary>The shell's search box of the top page, while it is shown.</summary>
    static SearchHandler SearchBox => Shell.GetSearchHandler(Top) is SearchHandler s && s.SearchBoxVisibility != SearchBoxVisibility.Hidden ? s : null;

    /// <summary>The search box's name: the x:Name of the page's field that holds it.</summary>
    static string Name(SearchHandler search) =>
        Top.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FirstOrDefault(f => f.GetValue(Top) == search)?.Name;

    static Element Find(string what) => Walk(Top).Where(Shown).FirstOrDefault(e => Name(e) == what || Text(e) == what);

    public static bool Tap(string what)
    {
        foreach (var list in Walk(Top).Where(Shown).OfType<SfListView>().Where(l => l.SwipeView != null && what == "action"))
        {
            foreach (var t in list.SwipeView.GestureRecognizers.OfType<TapGestureRecognizer>())
                t.SendTapped(list.SwipeView);
            return true;
        }
        foreach (var list in Walk(Top).Where(Shown).OfType<SfListView>())
            foreach (var item in list.Items)
                if (list.ItemTemplate?.CreateContent() is View v && (v.BindingContext = item) != null && Row(v).Contains(what))
                {
                    list.Tap(item);
                    return true;
                }
        foreach (var list in Walk(Top).Where(Shown).OfType<ListView>())
            foreach (var (item, view) in Rows(list))
                if (Row(view).Contains(what))
                {
                    Tap(list, item);
                    return true;
                }
        for (var e = Find(what); e != null; e = e.Parent)
        {
            switch (e)
            {
                case Button b: ((IButtonController)b).SendClicked(); return true;
                case RadioButton r: r.IsChecked = true; return true;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var t in v.GestureRecognizers.OfType<TapGestureRecognizer>())
                        t.SendTapped(v);
                    return true;
            }
        }
        return false;
    }

    /// <summary>A tap on a row of a Xamarin.Forms list, by its group and its place in it.</summary>
    public static void Tap(ListView list, object item)
    {
        if (!list.IsGroupingEnabled)
        {
            list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null);
            return;
        }
        var groups = list.ItemsSource.Cast<IEnumerable>().ToList();
        var group = groups.FindIndex(g => g.Cast<object>().Contains(item));
        list.NotifyRowTapped(group, groups[group].Cast<object>().ToList().IndexOf(item), null);
    }

    public static bool Type(string name, string text)
    {
        if (SearchBox is SearchHandler search && Name(search) == name)
        {
            search.Query = text;
            return true;
        }
        if (Find(name) is Entry entry)
        {
            entry.Text = text;
            entry.SendCompleted();
            return true;
        }
        if (Find(name) is Picker picker)
        {
            picker.SelectedItem = picker.ItemsSource?.Cast<object>().FirstOrDefault(i => i.ToString() == text);
            return true;
        }
        return false;
    }

    public static bool Swipe(string what, double offset)
    {
        foreach (var list in Walk(Top).Where(Shown).OfType<SfListView>())
            foreach (var item in list.Items)
                if (list.ItemTemplate?.CreateContent() is View v && (v.BindingContext = item) != null && Row(v).Contains(what))
                {
                    list.Swipe(item, offset < 0 ? Syncfusion.ListView.XForms.SwipeDirection.Left : Syncfusion.ListView.XForms.SwipeDirection.Right, System.Math.Abs(offset));
                    return true;
                }
        return false;
    }

    /// <summary>The back button: a popup closes, else the shell handles it.</summary>
    public static async void Back()
    {
        if (PopupNavigation.Instance.PopupStack.Count > 0)
            await PopupNavigation.Instance.PopAsync();
        else
            Application.Current.MainPage.SendBackButtonPressed();
    }

    /// <summary>A pull on the visible list.</summary>
    public static bool Refresh()
    {
        var e = Walk(Top).Where(Shown).FirstOrDefault(x => x is Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh || x is ListView l && l.IsPullToRefreshEnabled);
        if (e is Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh pull)
            pull.Pull();
        else if (e is ListView list)
            list.BeginRefresh();
        return e != null;
    }

    public static bool Menu(string text)
    {
        var item = (Application.Current.MainPage as Shell)?.Items.OfType<ShellItem>().FirstOrDefault(i => i.Title == text);
        if (item == null)
            return false;
        if (item.GetType().GetProperty("MenuItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(item) is MenuItem menu)
            menu.Command?.Execute(null);
        else
            Shell.Current.CurrentItem = item;
        return true;
    }
}
