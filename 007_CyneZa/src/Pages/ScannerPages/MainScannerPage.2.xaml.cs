/*
 * Shows the main barcode scanner page, turning the camera on and off in response to TurnOnScanner,
 * TurnOffScanner and ReleaseScanner. All three queue their work on the main thread and share the
 * _scannerRequested flag. That flag lets a later off or release request cancel an on request that
 * is still waiting for the camera permission check. The scanner view is built once, with bindings
 * to the view model, and is reused until ReleaseScanner disposes it.
 */
using CyneZa.Controls;
using CyneZa.Localization;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Pages.ScannerPages;

public partial class MainScannerPage : BaseScannerPage
{
    /// <summary>
    /// True from the start of an on request until an off or release request runs. TurnOnScanner
    /// checks it again after its await.
    /// </summary>
    bool _scannerRequested;

    public MainScannerPage(MainScannerViewModel viewModel)
    {
        BindingContext = viewModel;

        InitializeComponent();
    }

    public override void TurnOnScanner()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Set before the permission await so that an off or release request handled during the
            // await clears it, and the check below then skips enabling the camera.
            _scannerRequested = true;
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus == PermissionStatus.Granted && _scannerRequested)
            {
                // Reuses the current scanner view. A new one is built only when Content is not a
                // ScanerPageContent, for example after ReleaseScanner set it to null.
                if (Content is not ScanerPageContent scanerPage)
                {
                    scanerPage = new ScanerPageContent();
                    // These paths resolve against the page's BindingContext, the view model set in
                    // the constructor.
                    scanerPage.SetBinding(ScanerPageContent.AnalyzingProperty, "IsAnalyzing");
                    scanerPage.SetBinding(ScanerPageContent.CameraAllowedProperty, "IsCameraAllowed");
                    scanerPage.SetBinding(ScanerPageContent.ScanResultCommandProperty, "ScanResultCommand");
                    Content = scanerPage;
                }

                scanerPage.SetCameraEnabled(true);
            }
        });
    }

    public override void TurnOffScanner()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _scannerRequested = false;
            try
            {
                (Content as ScanerPageContent)?.SetCameraEnabled(false);
            }
            catch (Exception)
            {
            }
        });
    }

    public void ReleaseScanner()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _scannerRequested = false;
            try
            {
                (Content as ScanerPageContent)?.Dispose();
                // Clearing Content makes the next TurnOnScanner build and bind a fresh scanner
                // view instead of reusing the disposed one.
                Content = null;
            }
            catch (Exception)
            {
            }
        });
    }
}
