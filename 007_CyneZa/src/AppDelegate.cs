/*
 * Hosts the iOS side of the MAUI app. It builds the app through MauiProgram, tints navigation bars
 * white at launch and resolves the BLE keepalive host from the service container. Incoming links
 * that match either of two prefixes, whether from a URL scheme or a web-browsing activity, go to
 * AppLinkingUtil. It also flags the app as sleeping when it goes to the background.
 */
using Foundation;
using CyneZa.Utils;
using Microsoft.Extensions.DependencyInjection;
using UIKit;
using Valvavan.BLE.Mobile.Interface;

namespace CyneZa;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp()
    {
        return MauiProgram.CreateMauiApp();
    }

    public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
    {
        UINavigationBar.Appearance.TintColor = UIColor.White;

        // The base launch has to run first, because IPlatformApplication.Current and its services
        // exist only after MAUI has started.
        var result = base.FinishedLaunching(application, launchOptions);

        // Initialize BLE keepalive host on iOS after MAUI is fully initialized
        if (IPlatformApplication.Current?.Services is { } services)
        {
            var keepaliveHost = services.GetService<IKeepaliveHost>();
        }

        return result;
    }

    public override bool OpenUrl(UIApplication application, NSUrl url, NSDictionary options)
    {
        if (url is not null)
        {
            // Only URLs that start with one of these prefixes are claimed and reported as handled
            // by returning true. Every other URL falls through to the base handler.
            if (url.AbsoluteString.StartsWith("valvavan://authenticator/?") ||
                url.AbsoluteString.StartsWith("https://applink.valvavan.com/"))
            {
                AppLinkingUtil.SetLinking(url.AbsoluteString);
                return true;
            }
        }
        return base.OpenUrl(application, url, options);
    }

    public override bool ContinueUserActivity(UIApplication application, NSUserActivity userActivity, UIApplicationRestorationHandler completionHandler)
    {
        // Universal links arrive as web-browsing activities that carry WebPageUrl. They are
        // checked against the same prefixes as OpenUrl.
        if (userActivity.ActivityType == NSUserActivityType.BrowsingWeb)
        {
            var url = userActivity.WebPageUrl;
            if (url is not null)
            {
                if (url.AbsoluteString.StartsWith("valvavan://authenticator/?") ||
                    url.AbsoluteString.StartsWith("https://applink.valvavan.com/"))
                {
                    AppLinkingUtil.SetLinking(url.AbsoluteString);
                    return true;
                }
            }
        }
        return base.ContinueUserActivity(application, userActivity, completionHandler);
    }

    public override void DidEnterBackground(UIApplication application)
    {
        // The flag is set before the base call runs.
        AppStateContainer.IsOnSleep = true;
        base.DidEnterBackground(application);
    }
}
