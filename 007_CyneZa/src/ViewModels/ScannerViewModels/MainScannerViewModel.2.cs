/*
 * Drives the main QR scanner page: it gates camera use on permission, starts scanning on
 * navigation and routes scanned codes into the flows director. OnScanned takes the first result,
 * filters it through a ScannedCodeRepeatGuard and starts a workflow for codes with the expected
 * authenticator prefix. It pauses analysis meanwhile and resumes only if this page is still
 * showing. OnNavigatedTo is serialized by an interlocked flag, skips setup while a LoginPage is on
 * top of the modal stack, and otherwise either starts scanning or offers a popup that opens system
 * settings.
 */
using BarcodeScanning;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages.PinPages;
using CyneZa.Resources;
using CyneZa.Utils;
using CyneZa.Utils.QrCode;
using System.Threading;

namespace CyneZa.ViewModels.ScannerViewModels
{
    public class MainScannerViewModel : ViewModelBase
    {
        readonly ILogger<MainScannerViewModel> _log;
        readonly IFlowsDirector _flowDirector;
        readonly IPopUpsManager _popUpsManager;
        readonly IDiagnosticService _diagnosticService;
        readonly ScannedCodeRepeatGuard _repeatGuard = new();

        bool _isScanning;
        bool _isAnalyzing;
        bool _isCameraAllowed;
        /// <summary>
        /// 0 when idle and 1 while OnNavigatedTo runs; CompareExchange makes an overlapping call
        /// return without doing anything.
        /// </summary>
        int _onNavigatedLock;

        public bool IsAnalyzing { get => _isAnalyzing; set => SetProperty(ref _isAnalyzing, value); }
        public bool IsScanning { get => _isScanning; set => SetProperty(ref _isScanning, value); }
        public bool IsCameraAllowed { get => _isCameraAllowed; set => SetProperty(ref _isCameraAllowed, value); }
        public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; }

        public MainScannerViewModel(
            IFlowsDirector flowDirector,
            IPopUpsManager popUpsManager,
            IDiagnosticService diagnosticService,
            ILogger<MainScannerViewModel> log)
        {
            _flowDirector = flowDirector;
            _popUpsManager = popUpsManager;
            _diagnosticService = diagnosticService;
            _log = log;

            // OnScanned is awaited inside the command's handler rather than pushed to a pool task,
            // so it starts on the caller's context.
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>(async (result) =>
            {
                await OnScanned(result);
            });
        }

        async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                var text = barcodeResults.FirstOrDefault();
                if (text is not null && _repeatGuard.ShouldAccept(text.DisplayValue))
                {
                    IsAnalyzing = false;

                    if (text.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        // Hold marks this code before the workflow runs; ResumeIfStillShowing
                        // rearms the guard only when the scanner page is still visible afterwards.
                        _repeatGuard.Hold(text.DisplayValue);
                        await _flowDirector.StartWorkflow(text.DisplayValue);
                        await ResumeIfStillShowing();
                    }
                    else
                    {
                        IsAnalyzing = true;
                    }
                }
            }
            catch
            {
                // Any failure rearms the guard and restarts analysis before rethrowing, so a
                // failed scan does not leave the scanner paused.
                _repeatGuard.Rearm();
                IsAnalyzing = true;
                throw;
            }
        }

        async Task ResumeIfStillShowing()
        {
            var showing = await MainThread.InvokeOnMainThreadAsync(() => QrScannerPageHelper.IsShowing(this));
            if (showing)
            {
                _repeatGuard.Rearm();
                IsAnalyzing = true;
            }
        }

        public override async Task OnNavigatedTo()
        {
            if (Interlocked.CompareExchange(ref _onNavigatedLock, 1, 0) == 0)
            {
                try
                {
                    // When the top modal page of the first window is a LoginPage, the method
                    // returns without touching IsScanning or IsAnalyzing; the finally block still
                    // releases the lock.
                    if (Application.Current.Windows[0].Page.Navigation.ModalStack.Count > 0 &&
                        Application.Current.Windows[0].Page.Navigation.ModalStack[Application.Current.Windows[0].Page.Navigation.ModalStack.Count - 1] is LoginPage)
                        return;

                    // Only the current status is checked here. When it is granted, the guard is
                    // rearmed and both flags are switched on; otherwise a confirmation popup
                    // offers OnOpenSettings as its action.
                    var permission = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    IsCameraAllowed = permission == PermissionStatus.Granted;
                    if (IsCameraAllowed)
                    {
                        _repeatGuard.Rearm();
                        IsScanning = true;
                        IsAnalyzing = true;
                    }
                    else
                    {
                        await _popUpsManager.ShowConfirmationPopup(LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                               LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                               LocalizedResources.Instance["Button.Settings"],
                               new Func<Task>(OnOpenSettings));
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
            // Sets IsCameraAllowed from the permission helper; OnNavigatedTo also assigns it from
            // the checked camera status.
            IsCameraAllowed = await Methods.AskForRequiredPermissionAsync();
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // Analysis stops when the page is left, but IsScanning keeps its value.
            IsAnalyzing = false;
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        async Task OnOpenSettings()
        {
            try
            {
                // Popups are closed before the system settings screen opens; a failure in either
                // step is logged and tracked, not rethrown.
                await _popUpsManager.CloseAllPopups();
                AppInfo.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError("Error when opening system settings: {exceptionMessage}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }
    }
}
