// Stands in for the phone's display and touch screen: the current page (and any popup over it) is
// printed as numbered lines of what is visible, and a tap, typing or toggle on a line does what the
// finger would.
using System.Collections;
using System.Reflection;
using System.Text;
using BarcodeScanning;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;

namespace PhoneHost;

sealed class Screen
{
    /// <summary>One numbered line of the screen and what touching it does.</summary>
    public sealed class Control
    {
        public int Number;
        public string Kind = "";
        public string Text = "";
        public string Placeholder = "";
        public Element Element = null!;
        public Action? Tap;
        public Action<string>? Type;
        public Action? Toggle;
    }

    readonly List<Control> _controls = new();
    readonly Dictionary<(ItemsView, object), View> _itemViews = new();
    readonly List<(Control? Control, string Text)> _lines = new();
    List<string>? _collect;

    public IReadOnlyList<Control> Controls => _controls;

    public CameraView? Camera { get; private set; }

    /// <summary>What is in front: the page, the popups over it. Equal identities mean the same screen.</summary>
    public static string Identity(Window? window)
    {
        var page = window is null ? null : CurrentPage(window);
        return $"{page?.GetHashCode()}|{string.Join(",", MopupService.Instance.PopupStack.Select(p => p.GetHashCode()))}|{string.Join(",", Alerts.Open.Select(a => a.GetHashCode()))}";
    }

    public static Page? CurrentPage(Window window)
    {
        var root = window.Page;
        if (root is null)
            return null;
        return Resolve(root.Navigation.ModalStack.LastOrDefault() ?? root);
    }

    static Page Resolve(Page page) => page switch
    {
        Shell shell => ShellPage(shell) is { } p ? Resolve(p) : shell,
        NavigationPage navigation => navigation.CurrentPage is { } p ? Resolve(p) : navigation,
        TabbedPage tabbed => tabbed.CurrentPage is { } p ? Resolve(p) : tabbed,
        FlyoutPage flyout => flyout.Detail is { } p ? Resolve(p) : flyout,
        _ => page,
    };

    /// <summary>
    /// The shell's page in view. As the platform's shell renderer does when it shows a tab, the
    /// current content's page is made from its template the first time.
    /// </summary>
    static Page? ShellPage(Shell shell)
    {
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
        return shell.CurrentPage;
    }

    public string Render(Window? window)
    {
        _controls.Clear();
        _lines.Clear();
        Camera = null;

        // An alert is over everything; only the topmost one takes taps.
        var alerts = Alerts.Open;
        foreach (var alert in alerts.Reverse())
        {
            Line($"-- alert{(string.IsNullOrEmpty(alert.Title) ? "" : $" \"{alert.Title}\"")} --");
            if (!string.IsNullOrEmpty(alert.Message))
                Line($"   {alert.Message}");
            foreach (var button in alert.Buttons)
                Add("Button", button, null!, numbered: alert == alerts[^1], tap: () => alert.Answer(button));
        }

        var popups = MopupService.Instance.PopupStack;
        foreach (var popup in popups.Reverse())
        {
            Line($"-- popup {popup.GetType().Name} --");
            Walk(popup, numbered: alerts.Count == 0);
        }

        var page = window is null ? null : CurrentPage(window);
        if (page is null)
        {
            Line("== (no page) ==");
            return Text();
        }

        var title = string.IsNullOrEmpty(page.Title) ? window!.Title : page.Title;
        Line($"== {page.GetType().Name}{(string.IsNullOrEmpty(title) ? "" : $" \"{title}\"")} ==");
        var blocked = alerts.Count > 0 || popups.Any(p => !p.BackgroundInputTransparent);
        if (blocked)
            Line(alerts.Count > 0 ? "   (behind the alert)" : "   (behind the popup)");

        Walk(page, numbered: !blocked);

        foreach (var item in page.ToolbarItems)
            Add("Toolbar", item.Text ?? item.IconImageSource?.ToString() ?? "", item, numbered: !blocked,
                tap: () => { if (item.IsEnabled) ((IMenuItemController)item).Activate(); else Disabled(); });

        AddTabs(window!, page, !blocked);
        return Text();
    }

    string Text()
    {
        var text = new StringBuilder();
        foreach (var (control, line) in _lines)
            text.Append(control is null ? line
                : control.Number > 0 ? $"{control.Number,3}. {control.Kind}: {control.Text}"
                : $"   -  {control.Kind}: {control.Text}").Append('\n');
        return text.ToString();
    }

    void AddTabs(Window window, Page page, bool numbered)
    {
        if (window.Page is Shell shell && shell.CurrentItem is { } shellItem &&
            shellItem.Items.Count > 1 && Shell.GetTabBarIsVisible(page))
        {
            foreach (var section in shellItem.Items.Where(s => s.IsVisible))
            {
                var target = section;
                Add("Tab", section.Title + (section == shellItem.CurrentItem ? " *" : ""), section, numbered,
                    tap: () => shellItem.CurrentItem = target);
            }
        }

        var tabbed = (window.Page as TabbedPage) ?? (window.Page as NavigationPage)?.RootPage as TabbedPage;
        if (tabbed is not null)
        {
            foreach (var child in tabbed.Children)
            {
                var target = child;
                Add("Tab", child.Title + (child == tabbed.CurrentPage ? " *" : ""), child, numbered,
                    tap: () => tabbed.CurrentPage = target);
            }
        }
    }

    void Walk(Element element, bool numbered)
    {
        if (element is VisualElement { IsVisible: false })
            return;

        switch (element)
        {
            case Label label:
                var text = label.FormattedText?.ToString() is { Length: > 0 } formatted ? formatted : label.Text;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    if (Tappable(label) is { } labelTap)
                        Add("Item", text, label, numbered, tap: labelTap);
                    else if (_collect is not null)
                        _collect.Add(text.Trim());
                    else
                        Add("Label", text, label, numbered);
                }
                return;

            case InputView input:
                var shown = input is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text)
                    ? new string('*', input.Text.Length) : input.Text ?? "";
                Add("Entry", $"\"{input.Placeholder}\" = \"{shown}\"", input, numbered,
                    type: value => { if (input.IsEnabled && !input.IsReadOnly) input.Text = value; else Disabled(); },
                    placeholder: input.Placeholder ?? "");
                return;

            case Button button:
                Add("Button", ButtonText(button), button, numbered,
                    tap: () => { if (button.IsEnabled) button.SendClicked(); else Disabled(); });
                return;

            case ImageButton imageButton:
                Add("Button", $"({Describe(imageButton, imageButton.Source)})", imageButton, numbered,
                    tap: () => { if (imageButton.IsEnabled) imageButton.SendClicked(); else Disabled(); });
                return;

            case Switch toggle:
                Add("Switch", toggle.IsToggled ? "on" : "off", toggle, numbered,
                    toggle: () => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; else Disabled(); });
                return;

            case RadioButton radio:
                Add("Switch", $"{(radio.IsChecked ? "(o)" : "( )")} {radio.Content}", radio, numbered,
                    toggle: () => { if (radio.IsEnabled) radio.IsChecked = true; else Disabled(); });
                return;

            case CheckBox box:
                Add("Switch", box.IsChecked ? "[x]" : "[ ]", box, numbered,
                    toggle: () => { if (box.IsEnabled) box.IsChecked = !box.IsChecked; else Disabled(); });
                return;

            case ActivityIndicator { IsRunning: true }:
                Line("   (busy)");
                return;

            case CameraView camera:
                Camera = camera;
                Line($"   (camera {(camera.CameraEnabled ? camera.PauseScanning ? "paused" : "scanning: use scan TEXT" : "off")})");
                return;

            case ItemsView items:
                WalkItems(items, numbered);
                return;

            case ListView list:
                WalkList(list, numbered);
                return;
        }

        // Other views with a toggle of their own (the CustomSwitch package's switch).
        if (element is View && element.GetType().GetProperty("IsToggled") is { PropertyType: var t } toggledProperty && t == typeof(bool))
        {
            var view = (View)element;
            Add("Switch", (bool)toggledProperty.GetValue(view)! ? "on" : "off", view, numbered,
                toggle: () => { if (view.IsEnabled) toggledProperty.SetValue(view, !(bool)toggledProperty.GetValue(view)!); else Disabled(); });
            return;
        }

        // A tappable container without controls of its own is one item: its texts on one line.
        if (element is View container && Tappable(container) is { } tap && !HasControls(container))
        {
            AddItem(container, numbered, tap);
            return;
        }

        foreach (var child in Children(element))
            Walk(child, numbered);
    }

    static IEnumerable<Element> Children(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();

    static bool HasControls(Element element) => Children(element).Any(child =>
        child is VisualElement { IsVisible: true } &&
        (child is InputView or Button or ImageButton or Switch or CheckBox or ItemsView or ListView || HasControls(child)));

    void WalkItems(ItemsView itemsView, bool numbered)
    {
        var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? [];
        if (itemsView is CarouselView carousel)
        {
            // Only the slide in view is on the screen.
            var position = Math.Clamp(carousel.Position, 0, Math.Max(items.Count - 1, 0));
            items = items.Count > 0 ? [items[position]] : [];
            if (carousel.ItemsSource is IEnumerable all)
                Line($"   (slide {position + 1} of {all.Cast<object>().Count()})");
        }
        else if (itemsView is GroupableItemsView { IsGrouped: true })
        {
            items = items.SelectMany(group => (group as IEnumerable)?.Cast<object>() ?? [group]).ToList();
        }

        if (items.Count == 0 && itemsView.EmptyView is { } empty)
        {
            if (empty is View emptyView)
                Walk(emptyView, numbered);
            else if (itemsView.EmptyViewTemplate is null)
                Add("Label", empty.ToString()!, itemsView, numbered);
            return;
        }

        foreach (var item in items)
        {
            var view = ItemView(itemsView, item);
            var selectable = itemsView as SelectableItemsView;
            var tap = Tappable(view) ?? (selectable is { SelectionMode: not SelectionMode.None }
                ? () => Select(selectable, item)
                : null);
            AddItem(view, numbered, tap);
        }
    }

    static void Select(SelectableItemsView view, object item)
    {
        if (view.SelectionMode == SelectionMode.Multiple)
        {
            view.SelectedItems.Add(item);
            return;
        }
        // A second tap on the selected item selects it again.
        if (Equals(view.SelectedItem, item))
            view.SelectedItem = null;
        view.SelectedItem = item;
    }

    View ItemView(ItemsView itemsView, object item)
    {
        if (_itemViews.TryGetValue((itemsView, item), out var cached))
            return cached;

        var template = itemsView.ItemTemplate is DataTemplateSelector selector
            ? selector.SelectTemplate(item, itemsView)
            : itemsView.ItemTemplate;
        var view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
        view.BindingContext = item;
        view.Parent = itemsView;
        _itemViews[(itemsView, item)] = view;
        return view;
    }

    void WalkList(ListView list, bool numbered)
    {
        var items = list.ItemsSource?.Cast<object>().ToList() ?? [];
        foreach (var item in items)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            var cell = template?.CreateContent() as Cell;
            if (cell is not null)
            {
                cell.BindingContext = item;
                cell.Parent = list;
            }
            var view = (cell as ViewCell)?.View ?? new Label { Text = (cell as TextCell)?.Text ?? item.ToString() };
            var target = item;
            AddItem(view, numbered, () =>
            {
                list.SelectedItem = target;
                list.GetType().GetMethod("NotifyRowTapped", [typeof(int), typeof(Cell)])?.Invoke(list, [items.IndexOf(target), cell]);
            });
        }
    }

    /// <summary>An item line: the texts inside it, then the controls inside it on lines of their own.</summary>
    void AddItem(View view, bool numbered, Action? tap)
    {
        var control = Add("Item", "", view, numbered, tap: tap ?? (() => Console.WriteLine("  (tapping it does nothing)")));
        var outer = _collect;
        _collect = new List<string>();
        if (view is Label)
            Walk(view, numbered);
        else
            foreach (var child in Children(view))
                Walk(child, numbered);
        control.Text = string.Join(" | ", _collect).Replace('\n', ' ');
        _collect = outer;
    }

    /// <summary>What a tap on the view does through its tap gesture, or null when it has none.</summary>
    static Action? Tappable(View view)
    {
        var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        if (gesture is null)
            return null;
        return () =>
        {
            if (!view.IsEnabled) { Disabled(); return; }
            // SendTapped runs the gesture's Command and raises Tapped, as the platform's recognizer does.
            var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (send is not null)
                send.Invoke(gesture, send.GetParameters().Select((p, i) => i == 0 ? view : p.HasDefaultValue ? p.DefaultValue : null).ToArray());
            else if (gesture.Command?.CanExecute(gesture.CommandParameter) == true)
                gesture.Command.Execute(gesture.CommandParameter);
        };
    }

    static string ButtonText(Button button) =>
        !string.IsNullOrEmpty(button.Text) ? button.Text : $"({Describe(button, button.ImageSource)})";

    /// <summary>A view shown as an image: the name a screen reader would read, else the image's file or glyph.</summary>
    static string Describe(VisualElement view, ImageSource? image) =>
        SemanticProperties.GetDescription(view) is { Length: > 0 } description ? description
        : AutomationProperties.GetName(view) is { Length: > 0 } name ? name
        : image switch
        {
            FileImageSource file => file.File,
            FontImageSource font => $"icon {string.Join(" ", font.Glyph?.EnumerateRunes().Select(r => $"U+{r.Value:X4}") ?? [])}",
            null => "button",
            _ => image.ToString()!,
        };

    static void Disabled() => Console.WriteLine("  (it is disabled)");

    Control Add(string kind, string text, Element element, bool numbered,
        Action? tap = null, Action<string>? type = null, Action? toggle = null, string placeholder = "")
    {
        var control = new Control
        {
            Kind = kind, Text = text.Replace('\n', ' ').Trim(), Element = element, Placeholder = placeholder,
            Tap = tap, Type = type, Toggle = toggle,
        };
        if (numbered)
        {
            control.Number = _controls.Count + 1;
            _controls.Add(control);
        }
        _lines.Add((control, ""));
        return control;
    }

    void Line(string text) => _lines.Add((null, text));

    /// <summary>
    /// The control a command names, by number or by its text (exact first, then a part of it); a text
    /// in quotes is always a text ("5" is the key labelled 5, not line 5).
    /// </summary>
    public Control? Find(string reference, Func<Control, bool> usable)
    {
        if (reference.Length > 1 && reference[0] == '"' && reference[^1] == '"')
            reference = reference[1..^1];
        else if (int.TryParse(reference, out var number))
            return _controls.FirstOrDefault(c => c.Number == number);

        var candidates = _controls.Where(usable).ToList();
        return candidates.FirstOrDefault(c => Clean(c.Text).Equals(reference, StringComparison.OrdinalIgnoreCase))
            ?? candidates.FirstOrDefault(c => c.Text.Contains(reference, StringComparison.OrdinalIgnoreCase));
    }

    static string Clean(string text) => text.EndsWith(" *") ? text[..^2] : text;
}
