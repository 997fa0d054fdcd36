#if IOS
using CyneZa.Platforms.iOS.Utils;
using Microsoft.Maui.Platform;
#endif

namespace CyneZa.Controls
{
    public class FixedScrollView : ScrollView
    {
#if IOS
        Foundation.NSObject? _didShowObserver;
        Foundation.NSObject? _willHideObserver;

        public FixedScrollView()
        {
            _didShowObserver = UIKit.UIKeyboard.Notifications.ObserveDidShow(OnKeyboardHasBeenShown);
            _willHideObserver = UIKit.UIKeyboard.Notifications.ObserveWillHide(OnKeyboardHiding);
        }

        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
            if (Handler == null)
            {
                _didShowObserver?.Dispose();
                _didShowObserver = null;
                _willHideObserver?.Dispose();
                _willHideObserver = null;
            }
            else if (_didShowObserver == null)
            {
                _didShowObserver = UIKit.UIKeyboard.Notifications.ObserveDidShow(OnKeyboardHasBeenShown);
                _willHideObserver = UIKit.UIKeyboard.Notifications.ObserveWillHide(OnKeyboardHiding);
            }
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
                _ = ScrollToAsync(ScrollX, diff, true);
            }
        }
#endif
    }
}
