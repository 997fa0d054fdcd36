/*
 * Acts as the iOS application delegate: it builds the MAUI app and tints navigation bars white at
 * launch. Links matching either of two prefixes, whether opened directly or delivered as a
 * web-browsing activity, are stored through AppLinkingUtil and broadcast as an
 * IOSUrlScannedMessage; other links go to the base handler. Entering the background sets a shared
 * sleep flag.
 */
using System;

using CommunityToolkit.Mvvm.Messaging;

using Foundation;

using CyneZa.Messages;
using CyneZa.Utils;

using Microsoft.Maui;

using UIKit;

namespace CyneZa;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
    {
        return MauiProgram.CreateMauiApp();
    }

    public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
    {
        // Set before the base launch call, so navigation bars created during launch already get
        // the white tint.
        UINavigationBar.Appearance.TintColor = UIColor.White;

        return base.FinishedLaunching(application, launchOptions);
    }

    public override bool OpenUrl(UIApplication application, NSUrl url, NSDictionary options)
    {
        // The null check comes first because AbsoluteString is read on url; a non-matching link
        // returns base's result.
        if (url != null && (url.AbsoluteString.StartsWith("valvavan://authenticator/?") ||
            url.AbsoluteString.StartsWith("https://applink.example/")))
        {
            // The link is stored before the message is sent.
            AppLinkingUtil.SetLinking(url.AbsoluteString);
            WeakReferenceMessenger.Default.Send(new IOSUrlScannedMessage(url.AbsoluteString));
            return true;
        }

        return base.OpenUrl(application, url, options);
    }

    public override bool ContinueUserActivity(UIApplication application, NSUserActivity userActivity,
        UIApplicationRestorationHandler completionHandler)
    {
        // Universal links arrive as browsing-web activities, and only their WebPageUrl is checked
        // against the prefixes.
        if (userActivity.ActivityType == NSUserActivityType.BrowsingWeb)
        {
            var applink = userActivity.WebPageUrl;
            if (applink != null && (applink.AbsoluteString.StartsWith("valvavan://authenticator/?") ||
                applink.AbsoluteString.StartsWith("https://applink.example/")))
            {
                AppLinkingUtil.SetLinking(applink.AbsoluteString);
                WeakReferenceMessenger.Default.Send(new IOSUrlScannedMessage(applink.AbsoluteString));
                return true;
            }
        }

        return base.ContinueUserActivity(application, userActivity, completionHandler);
    }

    public override void DidEnterBackground(UIApplication application)
    {
        // Set before base handling runs.
        AppStateContainer.IsOnSleep = true;
        base.DidEnterBackground(application);
    }
}
