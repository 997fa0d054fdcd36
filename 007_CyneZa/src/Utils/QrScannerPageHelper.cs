/*
 * Locates the scanner page on screen so it can be turned on or off, and reports whether a given
 * ViewModel drives the visible page. The enable and disable calls both go through
 * TryApplyToScannerPage, which acts only on the last page of the window's navigation stack or on a
 * shell's current page, and otherwise does nothing.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CyneZa.Controls;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace CyneZa.Utils;

internal static class QrScannerPageHelper
{
    public static void TryDisableScanner()
    {
        TryApplyToScannerPage(page => page.TurnOffScanner());
    }

    public static void TryEnableScanner()
    {
        TryApplyToScannerPage(page => page.TurnOnScanner());
    }

    /// <summary>
    /// True when the flow's ViewModel is bound to the page currently on screen: the top of
    /// the modal stack, or else the shell's current page, and no popup other than a toast
    /// covers it.
    /// </summary>
    public static bool IsShowing(object viewModel)
    {
        var root = AppWindow.RootPage;
        if (root == null)
        {
            return false;
        }

        // The top modal page wins; only when the modal stack is empty does the check fall back to
        // the Shell's current page, or to AppWindow.CurrentPage when the root is not a Shell.
        var page = root.Navigation?.ModalStack?.LastOrDefault()
                   ?? (root is Shell shell ? shell.CurrentPage : AppWindow.CurrentPage);

        // Equality here is reference equality on the binding context, and any popup for which
        // IsToast is false makes the result false.
        return page?.BindingContext == viewModel
               && !MopupService.Instance.PopupStack.Any(p => !BaseScannerPage.IsToast(p));
    }

    private static void TryApplyToScannerPage(Action<BaseScannerPage> apply, [CallerMemberName] string? caller = null)
    {
        // The caller's member name is passed through; when no window is obtained, the action is
        // skipped.
        if (!AppWindow.TryGet(out var window, caller))
        {
            return;
        }

        var navRootPage = window.Page;
        var navStack = navRootPage?.Navigation?.NavigationStack;
        if (navStack is null || navStack.Count < 1)
        {
            return;
        }

        // Checks run in this order: the top stack page itself, then a shell at the top of the
        // stack, then the window's root page as a shell; the first scanner page found receives the
        // action.
        var lastPage = navStack[navStack.Count - 1];
        if (lastPage is BaseScannerPage page)
        {
            apply(page);
        }
        else if (lastPage is AppShell shellPage && shellPage.CurrentPage is BaseScannerPage scannerPage)
        {
            apply(scannerPage);
        }
        else if (navRootPage is AppShell appShell && appShell.CurrentPage is BaseScannerPage baseScannerPage)
        {
            apply(baseScannerPage);
        }
    }
}
