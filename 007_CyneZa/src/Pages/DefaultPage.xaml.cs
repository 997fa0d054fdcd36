using CommunityToolkit.Mvvm.Messaging;
using System.Diagnostics;

namespace CyneZa.Pages;

public partial class DefaultPage : ContentPage
{
    public DefaultPage()
	{
		InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        SetEdgeToEdge(true);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        SetEdgeToEdge(false);
    }

    private void SetEdgeToEdge(bool enable)
    {
#if ANDROID
        if (Activity is not Android.App.Activity activity)
            return;

        // Note: IWindowInsetsController is not used because it does not implement "SetSystemBarsAppearance" for Android.
        var controller = activity.Window.InsetsController;
        var windowDecorView = activity.Window.DecorView;

        if (enable)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                activity.Window.SetDecorFitsSystemWindows(false);
            else if (OperatingSystem.IsAndroidVersionAtLeast(23))
            {
                const SystemUiFlags visibilityFlags = SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen;
                windowDecorView.SystemUiVisibility = (StatusBarVisibility)visibilityFlags;

                activity.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                activity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }
            else
                windowDecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation);
#pragma warning restore CS0618 // Type or member is obsolete

            activity.Window.SetStatusBarColor(Colors.Transparent.ToPlatform());
            activity.Window.SetNavigationBarColor(Colors.Transparent.ToPlatform());
        }
        else
        {
#pragma warning disable CS0618 // Type or member is obsolete
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                activity.Window.SetDecorFitsSystemWindows(true);
            else if (OperatingSystem.IsAndroidVersionAtLeast(23))
            {
                windowDecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Visible;
                activity.Window.AddFlags(WindowManagerFlags.TranslucentStatus);
                activity.Window.ClearFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }
            else
                windowDecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Visible;
#pragma warning restore CS0618 // Type or member is obsolete

            activity.Window.SetStatusBarColor(Colors.White.ToPlatform());
            activity.Window.SetNavigationBarColor(Colors.White.ToPlatform());

            controller?.SetSystemBarsAppearance((int)WindowInsetsControllerAppearance.LightStatusBars, (int)WindowInsetsControllerAppearance.LightStatusBars);
            controller?.SetSystemBarsAppearance((int)WindowInsetsControllerAppearance.LightNavigationBars, (int)WindowInsetsControllerAppearance.LightNavigationBars);
        }
#endif
    }
}
