// Stand-in for the phone's screen (part of the host program): the current page as text, and the
// commands a user types instead of touching it.
using System.Globalization;
using System.Text;
using CheetahPrintUtility.ExtensionMethods;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace StandIn.MauiHost;

public sealed class TextScreen(Host host)
{
    public const string Help = "commands: menu | go N | tap X | type X text | pick X N | date X YYYY-MM-DD | toggle X | back | wait SECONDS | quit";

    /// <summary>
    /// Runs one command line (or answers the open question with it), waits for the app to
    /// settle and returns the screen, or why the command was refused.
    /// </summary>
    public string Run(string line)
    {
        if (host.Answer(line))
        {
            host.Settle();
            return Render();
        }
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return Render();
        }
        string error = words[0] switch
        {
            "menu" => null,
            "go" when words.Length == 2 && int.TryParse(words[1], out var item) => OnUi(() => Go(item)),
            "tap" when words.Length >= 2 => OnUi(() => Tap(line.Trim().Substring(4).Trim())),
            "type" when words.Length >= 2 => OnUi(() => Type(words[1], words.Length == 3 ? words[2] : "")),
            "pick" when words.Length == 3 && int.TryParse(words[2], out var index) => OnUi(() => Pick(words[1], index)),
            "date" when words.Length == 3 && DateTime.TryParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) => OnUi(() => PickDate(words[1], date)),
            "toggle" when words.Length == 2 => OnUi(() => Toggle(words[1])),
            "back" => OnUi(Back),
            "wait" when words.Length == 2 && double.TryParse(words[1], out var seconds) => Wait(seconds),
            _ => $"unknown command: {line.Trim()}\n{Help}"
        };
        if (error != null)
        {
            return error;
        }
        host.Settle();
        return words[0] == "menu" ? Menu() : Render();
    }

    private string OnUi(Func<string> command) => host.Dispatcher.Run(() => Task.FromResult(command()));

    private static string Wait(double seconds)
    {
        Thread.Sleep(TimeSpan.FromSeconds(seconds));
        return null;
    }

    public string Menu() => host.Dispatcher.Run(() => Task.FromResult(string.Join("\n",
        Shell.Current.Items.Select((item, index) => $"{index + 1} {item.Title}{(item == Shell.Current.CurrentItem ? " *" : "")}"))));

    private static string Go(int item)
    {
        if (item < 1 || item > Shell.Current.Items.Count)
        {
            return $"no menu item {item}";
        }
        ((IShellController)Shell.Current).OnFlyoutItemSelected(Shell.Current.Items[item - 1]);
        return null;
    }

    private string Back()
    {
        var page = host.CurrentPage();
        if (!page.SendBackButtonPressed() && page.Navigation.NavigationStack.Count > 1)
        {
            page.Navigation.PopAsync();
        }
        return null;
    }

    /// <summary>
    /// What is on top: the open popups, newest first, then the page.
    /// </summary>
    private IEnumerable<Element> Roots()
    {
        var popups = (Common.GetInstance<IPopupService>() as PopupService)?.OpenPopups ?? Array.Empty<Popup>();
        return popups.Reverse().Cast<Element>().Append(host.CurrentPage());
    }

    private static IEnumerable<Element> Visible(Element element)
    {
        if (element is VisualElement visual && !visual.IsVisible)
        {
            yield break;
        }
        yield return element;
        if (element is ListView)
        {
            yield break;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            foreach (var descendant in Visible(child))
            {
                yield return descendant;
            }
        }
    }

    private static bool IsEnabled(Element element)
    {
        for (var item = element; item != null; item = item.Parent)
        {
            if (item is VisualElement visual && !visual.IsEnabled)
            {
                return false;
            }
        }
        return true;
    }

    private T Find<T>(string id) where T : Element
    {
        foreach (var root in Roots())
        {
            var found = Visible(root).FirstOrDefault(element => element.AutomationId == id);
            if (found != null)
            {
                return found as T ?? Visible(found).OfType<T>().FirstOrDefault();
            }
        }
        return null;
    }

    private string Tap(string id)
    {
        foreach (var root in Roots())
        {
            var page = root as Page;
            var toolbarItem = page?.ToolbarItems.FirstOrDefault(item => item.AutomationId == id || item.Text == id);
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return null;
            }
            foreach (var element in Visible(root))
            {
                if (element is ImageButton imageButton && imageButton.AutomationId == id)
                {
                    imageButton.Command?.Execute(imageButton.CommandParameter);
                    return null;
                }
                if (element is Button button && (button.AutomationId == id || button.Text == id))
                {
                    if (!IsEnabled(button))
                    {
                        return $"{id} is off";
                    }
                    button.SendClicked();
                    return null;
                }
                var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null && Visible(element).OfType<Label>().Any(label => label.Text == id))
                {
                    tap.Command?.Execute(tap.CommandParameter);
                    return null;
                }
            }
            if (root is Popup)
            {
                break;
            }
        }
        return $"nothing to tap called {id}";
    }

    private string Type(string id, string text)
    {
        var entry = Find<Entry>(id);
        if (entry == null)
        {
            return $"no entry called {id}";
        }
        if (!IsEnabled(entry))
        {
            return $"{id} is off";
        }
        entry.Text = text;
        entry.SendCompleted();
        return null;
    }

    private string Pick(string id, int index)
    {
        var picker = Find<Picker>(id);
        if (picker == null)
        {
            return $"no picker called {id}";
        }
        if (index < 0 || index >= picker.Items.Count)
        {
            return $"{id} has no item {index}";
        }
        if (!IsEnabled(picker))
        {
            return $"{id} is off";
        }
        picker.SelectedIndex = index;
        return null;
    }

    private string PickDate(string id, DateTime date)
    {
        var picker = Find<DatePicker>(id);
        if (picker == null)
        {
            return $"no date picker called {id}";
        }
        if (!IsEnabled(picker))
        {
            return $"{id} is off";
        }
        picker.Date = date;
        return null;
    }

    private string Toggle(string id)
    {
        var toggle = Find<Switch>(id);
        if (toggle == null)
        {
            return $"no switch called {id}";
        }
        if (!IsEnabled(toggle))
        {
            return $"{id} is off";
        }
        toggle.IsToggled = !toggle.IsToggled;
        return null;
    }

    public string Render() => host.Dispatcher.Run(() => Task.FromResult(RenderOnUi()));

    private string RenderOnUi()
    {
        var text = new StringBuilder();
        var page = host.CurrentPage();
        text.AppendLine($"== {page.Title} ==");
        foreach (var item in page.ToolbarItems)
        {
            text.AppendLine($"toolbar [{item.AutomationId ?? item.Text}] {item.Text}");
        }
        foreach (var root in Roots().Reverse())
        {
            if (root is Popup)
            {
                text.AppendLine("-- popup --");
            }
            foreach (var element in Visible(root))
            {
                var line = Describe(element);
                if (!string.IsNullOrEmpty(line))
                {
                    text.AppendLine(line);
                }
            }
        }
        return text.ToString().TrimEnd();
    }

    /// <summary>
    /// The element's visible texts on one line.
    /// </summary>
    public string Describe(Popup popup) => string.Join(" | ", Visible(popup).Select(Describe).Where(line => !string.IsNullOrEmpty(line)));

    private static string Id(Element element, string fallback) => $"[{element.AutomationId ?? fallback}]";

    private static string Describe(Element element)
    {
        string off = IsEnabled(element) ? "" : " (off)";
        switch (element)
        {
            case Label label:
                var text = label.FormattedText?.ToString() ?? label.Text;
                bool tappable = label.Parent is View row && row.GestureRecognizers.Count > 0 && ((IVisualTreeElement)row).GetVisualChildren().FirstOrDefault() == label;
                return string.IsNullOrEmpty(text) ? null : tappable ? $"{text} (tap)" : text;
            case Button button:
                return $"{Id(button, button.Text)} {button.Text}{off}";
            case Entry entry:
                return $"{Id(entry, (entry.Parent?.Parent as Element)?.AutomationId ?? entry.Placeholder)} entry: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{off}";
            case Picker picker:
                return $"{Id(picker.Parent?.Parent as Element ?? picker, "picker")} picker: "
                    + string.Join(" ", picker.Items.Select((item, index) => index == picker.SelectedIndex ? $"*{index}:{item}*" : $"{index}:{item}")) + off;
            case Switch toggle:
                return $"{Id(toggle, "switch")} switch: {(toggle.IsToggled ? "on" : "off")}{off}";
            case ImageButton imageButton:
                return $"{Id(imageButton, "image button")} ({(imageButton.Source as FileImageSource)?.File}){off}";
            case Slider slider:
                return $"{Id(slider, "slider")} slider: {slider.Value}{off}";
            case DatePicker date:
                return $"{Id(date, "date")} date: {date.Date:yyyy-MM-dd}{off}";
            case ProgressBar progress:
                return $"progress: {progress.Progress:P0}";
            case ListView list:
                return ListRows(list);
            default:
                return null;
        }
    }

    /// <summary>
    /// The list's rows, each with its elements as the page shows them and the files of its images.
    /// </summary>
    private static string ListRows(ListView list)
    {
        var rows = new StringBuilder("list:");
        foreach (var item in list.ItemsSource ?? Array.Empty<object>())
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view == null)
            {
                rows.Append($"\n  - {item}");
                continue;
            }
            view.BindingContext = item;
            rows.Append("\n  - " + string.Join(" | ", Visible(view)
                .Select(element => element is Image image ? $"({(image.Source as FileImageSource)?.File})" : Describe(element))
                .Where(text => !string.IsNullOrEmpty(text))));
        }
        return rows.ToString();
    }
}
