#if IOS
using CyneZa.Platforms.iOS.Utils;
using Microsoft.Maui.Platform;
#endif

namespace CyneZa.Controls
{
    public class FixedScrollView : ScrollView
    {
#if IOS
        public FixedScrollView()
        {
            UIKit.UIKeyboard.Notifications.ObserveDidShow(OnKeyboardHasBeenShown);
            UIKit.UIKeyboard.Notifications.ObserveWillHide(OnKeyboardHiding);
        }

        void OnKeyboardHasBeenShown(object sender, UIKit.UIKeyboardEventArgs args)
        {
            if (Application.Current.Windows[0].Page is NavigationPage navPage
                && navPage.CurrentPage is ContentPage page)
            {
                MoveContent(page, args);
            }
            else if (Application.Current.Windows[0].Page is AppShell shellPage
              && shellPage.CurrentPage is ContentPage contentPage)
            {
                MoveContent(contentPage, args);
            }
        }
        void OnKeyboardHiding(object sender, UIKit.UIKeyboardEventArgs args)
        {
            Margin = new Thickness(Margin.Left, 0, Margin.Right, 0);
        }

        void MoveContent(ContentPage page, UIKit.UIKeyboardEventArgs args)
        {
            var nativeScrollView = this.ToPlatform(Handler!.MauiContext!);
            var nativeOwner = nativeScrollView.FindFirstResponder() ?? nativeScrollView;
            var nativeFocused = page.Content.ToPlatform(Handler.MauiContext);
            var kbFrame = UIKit.UIKeyboard.FrameEndFromNotification(args.Notification);
            double diff = nativeOwner.GetOverlapDistance(nativeFocused, kbFrame);
            if (diff > 0)
            {
                Margin = new Thickness(Margin.Left, 0, Margin.Right, diff * DeviceDisplay.MainDisplayInfo.Density);
                _ = ScrollToAsync(X, diff, true);
            }
        }
#endif
    }
}
