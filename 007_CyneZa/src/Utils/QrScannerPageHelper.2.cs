using System.Runtime.CompilerServices;
using CyneZa.Controls;
using Mopups.Services;

namespace CyneZa.Utils;

static class QrScannerPageHelper
{
    /// <summary>
    /// Toggles the scanner on the scanner page that is currently on top of the
    /// navigation stack. If that page is not a scanner page the request is skipped.
    /// </summary>
    public static void TryDisableScanner()
    {
        TryApplyToScannerPage(page => page.TurnOffScanner());
    }

    /// <inheritdoc cref="TryDisableScanner" />
    public static void TryEnableScanner()
    {
        TryApplyToScannerPage(page => page.TurnOnScanner());
    }

    /// <summary>
    /// Tells whether a scanner page with the given view model is showing to the
    /// user right now, so a scanner reacts only to its own page instead of to
    /// every scanner page alive in the stack.
    /// </summary>
    public static bool IsShowing(object? viewModel)
    {
        if (AppWindow.RootPage is not Page rootPage) return false;

        Page? current = rootPage.Navigation?.ModalStack?.LastOrDefault() ?? (rootPage is Shell shell ? shell.CurrentPage : AppWindow.CurrentPage);
        return current is not null && ReferenceEquals(current.BindingContext, viewModel)
            && !MopupService.Instance.PopupStack.Any(p => !BaseScannerPage.IsToast(p));
    }

    static void TryApplyToScannerPage(Action<BaseScannerPage> apply, [CallerMemberName] string? caller = null)
    {
        if (!AppWindow.TryGet(out var window, caller)) return;

        var stackCount = window.Page?.Navigation?.NavigationStack?.Count ?? 0;
        if (stackCount < 1) return;

        var top = window.Page!.Navigation!.NavigationStack[stackCount - 1];

        if (top is BaseScannerPage topPage)
            apply(topPage);
        else if (top is AppShell appShell && appShell.CurrentPage is BaseScannerPage shellPage)
            apply(shellPage);
        else if (window.Page is AppShell rootShell && rootShell.CurrentPage is BaseScannerPage rootShellPage)
            apply(rootShellPage);
    }
}
