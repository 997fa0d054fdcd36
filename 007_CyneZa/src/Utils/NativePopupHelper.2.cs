/*
 * Shows native iOS alert dialogs above whatever screen is on top. Each ShowPopup call builds a
 * UIAlertController, colors its button titles from hex strings and adds the actions. It then walks
 * from the key window's root view controller down to the visible controller and presents the alert
 * there.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using System;
using UIKit;
using Security;
using Foundation;

namespace CyneZa.Utils
{
    public class NativePopupHelper
    {
        /// <summary>
        /// Follows the selected tab of a tab bar controller, the visible controller of a navigation
        /// controller, or a presented controller, recursing until none applies. Tab and navigation
        /// containers are checked before presented controllers. For example, a tab bar whose
        /// selected tab is a navigation controller showing X returns X, or whatever X has
        /// presented.
        /// </summary>
        private static UIViewController TopViewControllerWithRootViewController(UIViewController rootViewController)
        {
            if (rootViewController is UITabBarController)
            {
                UITabBarController tabBarController = (UITabBarController)rootViewController;
                return TopViewControllerWithRootViewController(tabBarController.SelectedViewController);
            }
            else if (rootViewController is UINavigationController)
            {
                UINavigationController navigationController = (UINavigationController)rootViewController;
                return TopViewControllerWithRootViewController(navigationController.VisibleViewController);
            }
            else if (rootViewController.PresentedViewController != null)
            {
                UIViewController presentedViewController = rootViewController.PresentedViewController;
                return TopViewControllerWithRootViewController(presentedViewController);
            }
            else
            {
                return rootViewController;
            }
        }

        /// <summary>
        /// Show native alert popup dialog with a confirm button
        /// </summary>
        /// <param name="title">Alert title</param>
        /// <param name="message">Message text</param>
        /// <param name="confirmButtonText">Text for confirm button</param>
        /// <param name="confirmButtonColorHexString">Confirm button color</param>
        /// <param name="cancelButtonText">Cancel button text</param>
        /// <param name="cancelButtonColorHexString">Cancel button color</param>
        /// <param name="onConfirmedAction">Confirm button tap handler</param>
        public static void ShowPopup(string title, string message, string confirmButtonText,
            string confirmButtonColorHexString, string cancelButtonText, string cancelButtonColorHexString, Action onConfirmedAction)
        {
            // Creates an alert with one cancel button and one confirm button.
            var alert = UIAlertController.Create(title, message, UIAlertControllerStyle.Alert);

            // The cancel action has no handler, so tapping it only dismisses the alert.
            var okAction = UIAlertAction.Create(cancelButtonText, UIAlertActionStyle.Cancel, null);
            // Only the confirm button runs the callback, and a null callback is allowed.
            var confirmAction = UIAlertAction.Create(confirmButtonText, UIAlertActionStyle.Default,
                (action) => { onConfirmedAction?.Invoke(); });

            // Color.FromArgb parses the hex string, ToPlatform turns it into a UIColor, and
            // key-value coding applies it as the button's title color.
            confirmAction.SetValueForKey(Color.FromArgb(confirmButtonColorHexString).ToPlatform(),
                new Foundation.NSString("_titleTextColor"));
            okAction.SetValueForKey(Color.FromArgb(cancelButtonColorHexString).ToPlatform(),
                new Foundation.NSString("_titleTextColor"));

            alert.AddAction(okAction);
            alert.AddAction(confirmAction);

            // Presenting on the root controller alone would fail while another controller is
            // already presented, so the walk finds the topmost one.
            var rootViewController = UIApplication.SharedApplication.Delegate.GetWindow().RootViewController;

            var topViewController = TopViewControllerWithRootViewController(rootViewController);

            // The alert is presented animated, with no completion handler.
            topViewController.PresentViewController(alert, true, null);
        }

        /// <summary>
        /// Show native alert popup dialog
        /// </summary>
        /// <param name="title">Alert title</param>
        /// <param name="message">Message text</param>
        /// <param name="confirmButtonText">Text for confirm button</param>
        /// <param name="confirmButtonColorHexString">Confirm button color</param>
        public static void ShowPopup(string title, string message, string confirmButtonText, string confirmButtonColorHexString)
        {
            // Creates a single-button alert; the button has no handler and only dismisses the
            // alert.
            var alert = UIAlertController.Create(title, message, UIAlertControllerStyle.Alert);

            var confirmAction = UIAlertAction.Create(confirmButtonText, UIAlertActionStyle.Default, null);

            confirmAction.SetValueForKey(Color.FromArgb(confirmButtonColorHexString).ToPlatform(), new Foundation.NSString("_titleTextColor"));
            alert.AddAction(confirmAction);

            var rootViewController = UIApplication.SharedApplication.Delegate.GetWindow().RootViewController;
            var topViewController = TopViewControllerWithRootViewController(rootViewController);

            topViewController.PresentViewController(alert, true, null);
        }
    }
}
