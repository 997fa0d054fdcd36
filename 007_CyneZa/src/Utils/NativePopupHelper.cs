#if IOS
using Foundation;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using System;
using UIKit;
#endif

namespace CyneZa.Utils;

public class NativePopupHelper
{
#if IOS
    /// <summary>
    /// Walks down from the window root to the controller currently on screen, because an alert
    /// presented from a controller that is covered or already presenting does not appear.
    /// </summary>
    static UIViewController TopViewControllerWithRootViewController(UIViewController rootViewController)
    {
        if (rootViewController is UITabBarController tabBarController)
        {
            return TopViewControllerWithRootViewController(tabBarController.SelectedViewController);
        }
        if (rootViewController is UINavigationController navigationController)
        {
            return TopViewControllerWithRootViewController(navigationController.VisibleViewController);
        }
        // Follows the chain of modal presentations so the alert stacks on the topmost one.
        if (rootViewController.PresentedViewController != null)
        {
            var presentedViewController = rootViewController.PresentedViewController;
            return TopViewControllerWithRootViewController(presentedViewController);
        }
        return rootViewController;
    }

    /// <summary>
    /// Cancel only dismisses. Confirm runs onConfirmedAction, and a null action is allowed.
    /// </summary>
    public static void ShowPopup(string title, string message, string confirmButtonText, string confirmButtonColorHexString, string cancelButtonText, string cancelButtonColorHexString, Action onConfirmedAction)
    {
        var handler = onConfirmedAction;
        var alerController = UIAlertController.Create(title, message, UIAlertControllerStyle.Alert);
        var cancelAction = UIAlertAction.Create(cancelButtonText, UIAlertActionStyle.Cancel, null);
        var confirmAction = UIAlertAction.Create(confirmButtonText, UIAlertActionStyle.Default, sender => handler?.Invoke());
        // UIAlertAction has no public title-color property, so the color is set through key-value
        // coding. The hex string must parse as a MAUI color.
        confirmAction.SetValueForKey(Color.FromArgb(confirmButtonColorHexString).ToPlatform(), new NSString("_titleTextColor"));
        cancelAction.SetValueForKey(Color.FromArgb(cancelButtonColorHexString).ToPlatform(), new NSString("_titleTextColor"));
        alerController.AddAction(cancelAction);
        alerController.AddAction(confirmAction);

        var rootViewController = TopViewControllerWithRootViewController(UIApplication.SharedApplication.Delegate.GetWindow().RootViewController);
        rootViewController.PresentViewController(alerController, true, null);
    }

    /// <summary>
    /// Single-button variant: the button only dismisses the alert, and no callback runs.
    /// </summary>
    public static void ShowPopup(string title, string message, string confirmButtonText, string confirmButtonColorHexString)
    {
        var alerController = UIAlertController.Create(title, message, UIAlertControllerStyle.Alert);
        var confirmAction = UIAlertAction.Create(confirmButtonText, UIAlertActionStyle.Default, null);
        confirmAction.SetValueForKey(Color.FromArgb(confirmButtonColorHexString).ToPlatform(), new NSString("_titleTextColor"));
        alerController.AddAction(confirmAction);

        var rootViewController = TopViewControllerWithRootViewController(UIApplication.SharedApplication.Delegate.GetWindow().RootViewController);
        rootViewController.PresentViewController(alerController, true, null);
    }
#else
    // Off iOS the alert is MAUI's own, shown on the window's page; its buttons keep the default colors.
    public static void ShowPopup(string title, string message, string confirmButtonText, string confirmButtonColorHexString, string cancelButtonText, string cancelButtonColorHexString, Action onConfirmedAction)
    {
        if (AppWindow.RootPage is not Page page)
            return;
        page.Dispatcher.Dispatch(async () =>
        {
            if (await page.DisplayAlertAsync(title, message, confirmButtonText, cancelButtonText))
                onConfirmedAction?.Invoke();
        });
    }

    public static void ShowPopup(string title, string message, string confirmButtonText, string confirmButtonColorHexString)
    {
        if (AppWindow.RootPage is not Page page)
            return;
        page.Dispatcher.Dispatch(async () => await page.DisplayAlertAsync(title, message, confirmButtonText));
    }
#endif
}
