using CyneZa.Controls;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Pages.ScannerPages
{
    public partial class MainScannerPage : BaseScannerPage
    {
        /// <summary>
        /// True while a turn-on is pending or active. Both stop paths clear it.
        /// </summary>
        bool _scannerRequested = false;
        public MainScannerPage(MainScannerViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();

            // The camera runs while the scanner tab is on screen, as on the other scanner pages.
            Appearing += (_, _) => { if (Utils.AppStateContainer.IsOnSleep == false) TurnOnScanner(); };
            Disappearing += (_, _) => TurnOffScanner();
        }

        public override void TurnOnScanner()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _scannerRequested = true;
#if IOS
                var cameraPerm = await Permissions.CheckStatusAsync<Permissions.Camera>();
#else
                // The stand-in camera needs no permission.
                var cameraPerm = PermissionStatus.Granted;
#endif

                // The flag is checked again after the await because a TurnOffScanner or
                // ReleaseScanner queued meanwhile clears it, and the camera then stays off.
                if (cameraPerm != PermissionStatus.Granted || !_scannerRequested)
                    return;

                // Content is built only after access is granted and is reused across off/on
                // cycles. Its bindings resolve against the view model set as BindingContext.
                var pageContent = Content as ScanerPageContent;
                if (pageContent == null)
                {
                    pageContent = new ScanerPageContent();
                    pageContent.SetBinding(ScanerPageContent.AnalyzingProperty, new Binding("IsAnalyzing"));
                    pageContent.SetBinding(ScanerPageContent.CameraAllowedProperty, new Binding("IsCameraAllowed"));
                    pageContent.SetBinding(ScanerPageContent.ScanResultCommandProperty, new Binding("ScanResultCommand"));

                    Content = pageContent;
                }

                pageContent.SetCameraEnabled(true);
            });
        }

        public override void TurnOffScanner()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _scannerRequested = false;
                try
                {
                    if (Content is ScanerPageContent pageContent)
                        pageContent.SetCameraEnabled(false);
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
                    if (Content is ScanerPageContent pageContent)
                        pageContent.Dispose();

                    // Content is cleared so the next TurnOnScanner builds a fresh instance instead
                    // of reusing the disposed one.
                    Content = null;
                }
                catch (Exception)
                {

                }
            });
        }
    }
}
