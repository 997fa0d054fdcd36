// Stands in for the phone's alert dialogs (UIAlertController on iOS): a page's DisplayAlertAsync and
// DisplayActionSheetAsync go to its window's alert manager, whose platform part this is. The open alert
// is printed on top of the screen with its buttons numbered, and a tap on a button answers it.
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace PhoneHost;

static class Alerts
{
    /// <summary>An open alert: its buttons in the order shown, and what a tap on one does.</summary>
    public sealed record Alert(string? Title, string? Message, IReadOnlyList<string> Buttons, Action<string> Answer);

    static readonly List<Alert> OpenAlerts = new();

    public static IReadOnlyList<Alert> Open => OpenAlerts;

    /// <summary>The window's alert manager (MAUI's, internal) is replaced by one that opens the alerts here.</summary>
    public static void Install(Window window)
    {
        var manager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!;
        manager.SetValue(window, DispatchProxy.Create(manager.PropertyType, typeof(Manager)));
    }

    /// <summary>
    /// The window's page is on the platform, as the phone's renderer makes it: alerts asked of it are shown
    /// at once, not kept for later (a navigation page has its navigation view already).
    /// </summary>
    public static void Attach(Page? page)
    {
        if (page is { Handler: null })
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!.SetValue(page, true);
    }

    static void Show(string? title, string? message, IEnumerable<string?> buttons, Action<string> answer)
    {
        Alert? alert = null;
        alert = new Alert(title, message, buttons.OfType<string>().ToList(), text =>
        {
            OpenAlerts.Remove(alert!);
            answer(text);
        });
        OpenAlerts.Add(alert);
    }

    /// <summary>The alert manager's calls: alerts and action sheets open here, the rest (busy indicator, prompts) do nothing.</summary>
    public class Manager : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            switch (args)
            {
                // As on iOS, the cancel button comes first.
                case [Page, AlertArguments a]:
                    Show(a.Title, a.Message, [a.Cancel, a.Accept], text => a.SetResult(text == a.Accept));
                    break;
                case [Page, ActionSheetArguments s]:
                    Show(s.Title, null, [s.Destruction, .. s.Buttons ?? [], s.Cancel], s.SetResult);
                    break;
            }
            return null;
        }
    }
}
