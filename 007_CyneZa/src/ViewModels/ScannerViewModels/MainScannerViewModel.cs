/*
 * Drives the main QR scanner. It requests camera permission while the page is being navigated to
 * and re-checks the status each time the page appears. It then either starts scanning or shows a
 * confirmation popup whose Settings button opens the system settings. Codes with the authenticator
 * link prefix start a workflow through the flows director, other codes resume analysis at once,
 * and leaving the page stops analysis. An interlocked flag keeps overlapping appearance handling
 * from running twice.
 */
using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages.PinPages;
using Microsoft.Extensions.Logging;
using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels.ScannerViewModels
{
    public class MainScannerViewModel : ScannerViewModelBase
    {
        readonly ILogger<MainScannerViewModel> _log;
        readonly IFlowsDirector _flowDirector;
        readonly IPopUpsManager _popUpsManager;
        readonly IDiagnosticService _diagnosticService;

        bool _isScanning;
        bool _isCameraAllowed;

        /// <summary>
        /// 0 when free and 1 while OnNavigatedTo runs; it is changed only through Interlocked.
        /// </summary>
        int _onNavigatedLock;

        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }
        public bool IsCameraAllowed
        {
            get => _isCameraAllowed;
            set => SetProperty(ref _isCameraAllowed, value);
        }


        public MainScannerViewModel(IFlowsDirector flowDirector, IPopUpsManager popUpsManager,
            IDiagnosticService diagnosticService, ILogger<MainScannerViewModel> log)
        {
            _flowDirector = flowDirector;
            _popUpsManager = popUpsManager;
            _diagnosticService = diagnosticService;
            _log = log;

            ScanResultCommand = new Command<IReadOnlySet<BarcodeScanning.BarcodeResult>>(
                async (result) => await OnScanned(result)
            );
        }

        async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                var barcodeResult = barcodeResults.FirstOrDefault();

                if (barcodeResult is not null &&
                    RepeatGuard.ShouldAccept(barcodeResult.DisplayValue))
                {
                    IsAnalyzing = false;

                    if (barcodeResult.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        RepeatGuard.Hold(barcodeResult.DisplayValue);
                        await _flowDirector.StartWorkflow(barcodeResult.DisplayValue);
                        await ResumeIfStillShowing();
                    }
                    else
                    {
                        IsAnalyzing = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Release the IsAnalyzing lock so the scanner does not get stuck
                ResumeScanning();
                _log.LogError(e, "Exception while handling scanned code");
                _diagnosticService.TrackError(e);
            }
        }

        public override async Task OnNavigatedTo()
        {
            // Only the call that swaps 0 to 1 proceeds. Example: a second OnNavigatedTo arriving
            // while the first awaits the permission check finds 1 and returns without doing
            // anything.
            if (Interlocked.CompareExchange(ref _onNavigatedLock, 1, 0) == 0)
            {
                try
                {
                    // When a LoginPage is the topmost modal on the first window, scanning is not
                    // started; the finally block still frees the flag.
                    if (Application.Current.Windows[0].Page.Navigation.ModalStack.Count > 0 &&
                        Application.Current.Windows[0].Page.Navigation.ModalStack[Application.Current.Windows[0].Page.Navigation.ModalStack.Count - 1] is LoginPage)
                    {
                        return;
                    }

                    // CheckStatusAsync reads the current status without prompting; the request
                    // itself happens in OnNavigatingTo.
#if IOS
                    var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
#else
                    // The stand-in camera needs no permission.
                    var cameraStatus = PermissionStatus.Granted;
#endif
                    IsCameraAllowed = cameraStatus == PermissionStatus.Granted;
                    if (IsCameraAllowed)
                    {
                        IsScanning = true;
                        ResumeScanning();
                    }
                    else
                    {
                        // Any status other than Granted shows this popup, with OnOpenSettings
                        // passed alongside the Settings button text.
                        await _popUpsManager.ShowConfirmationPopup(
                                LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                                LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                                LocalizedResources.Instance["Button.Settings"],
                                OnOpenSettings
                            );
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref _onNavigatedLock, 0);
                }
            }
        }
        public override async Task OnNavigatingTo(object parameter)
        {
            // Runs before OnNavigatedTo, whose status check then overwrites IsCameraAllowed.
            IsCameraAllowed = await Methods.AskForRequiredPermissionAsync();
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // Stops analysis whenever the page is left, including on forward navigation.
            IsAnalyzing = false;
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        async Task OnOpenSettings()
        {
            try
            {
                // Popups are closed before the settings screen opens. Any failure is logged with
                // its message and tracked.
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError("Error when opening system settings: {exceptionMessage}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }
    }
}
