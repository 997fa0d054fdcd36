/*
 * Runs a camera QR scan that unlocks one chosen workstation with one chosen credential, both taken
 * from the navigation parameter. Each scan goes through a repeat guard so the same code isn't
 * handled twice. Only codes with the expected prefix start the workstation-specific unlock flow,
 * and analysis resumes afterwards only if the scanner page is still shown. IsAnalyzing is cleared
 * while a code is handled and when the page is left, and set again whenever the guard is rearmed.
 * On arrival, camera permission is checked: scanning starts if it is granted, otherwise a popup
 * offers the system settings.
 */
using BarcodeScanning;
using CyneZa.Interfaces;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;
using CyneZa.Utils.QrCode;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.ViewModels.ScannerViewModels;

public class WorkstationUnlockScannerViewModel : ViewModelBase
{
    #region FIELDS AND PROPS

    private readonly INavigationService _navigationService;
    private readonly ILogger<WorkstationUnlockScannerViewModel> _log;
    private readonly IFlowsDirector _flowDirector;
    private readonly IPopUpsManager _popUpsManager;
    private readonly IDiagnosticService _diagnosticService;
    private WorkstationUnlockScannerParams _params;

    private bool _isScanning;
    private bool _isAnalyzing;
    private bool _isCameraAllowed;
    /// <summary>
    /// Holds 0 or 1; changed only through Interlocked, so overlapping OnNavigatedTo calls return at
    /// once instead of running together.
    /// </summary>
    private int _onNavigatedLock;
    public bool IsAnalyzing { get => _isAnalyzing; set => SetProperty(ref _isAnalyzing, value); }
    public bool IsScanning { get => _isScanning; set => SetProperty(ref _isScanning, value); }
    public bool IsCameraAllowed { get => _isCameraAllowed; set => SetProperty(ref _isCameraAllowed, value); }

    /// <summary>
    /// The null-conditional chain gives an empty string until parameters arrive.
    /// </summary>
    public string WorkstationName => _params?.WorkstationCredential?.WorkstationModel?.DesktopName ?? string.Empty;
    public string CredentialName => _params?.WorkstationCredential?.Credential?.DisplayLogin ?? string.Empty;

    public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; }
    public Command CancelCommand { get; }

    /// <summary>
    /// Used by OnScanned, ResumeIfStillShowing and OnNavigatedTo; it is rearmed each time analysis
    /// is switched back on.
    /// </summary>
    private readonly ScannedCodeRepeatGuard _repeatGuard = new();
    #endregion //FIELDS AND PROPS

    #region CONSTRUCTORS

    public WorkstationUnlockScannerViewModel(
        IFlowsDirector flowDirector,
        IPopUpsManager popUpsManager,
        IDiagnosticService diagnosticService,
        INavigationService navigationService,
        ILogger<WorkstationUnlockScannerViewModel> log)
    {
        _flowDirector = flowDirector;
        _popUpsManager = popUpsManager;
        _diagnosticService = diagnosticService;
        _navigationService = navigationService;
        _log = log;

        CancelCommand = new Command(async () => await Close());
        ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>(async result => await OnScanned(result));
    }
    #endregion //CONSTRUCTORS

    private async Task Close()
    {
        await _navigationService.NavigateBack();
    }

    private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
    {
        try
        {
            // Only the first result in the set is used; an empty set yields null and the method
            // returns.
            var barcodeResult = barcodeResults.FirstOrDefault();
            if (barcodeResult == null || !_repeatGuard.ShouldAccept(barcodeResult.DisplayValue))
                return;

            // Analysis is switched off while this code is handled.
            IsAnalyzing = false;
            var qrCode = barcodeResult.DisplayValue;

            // Codes without this prefix skip the hold and fall through to turn analysis straight
            // back on.
            if (qrCode.StartsWith("valvavan://authenticator/?"))
            {
                // The code is held before the unlock flow is awaited.
                _repeatGuard.Hold(qrCode);
                _log.LogInformation("QR code scanned for workstation unlock");
                // These members of _params are read without null checks; a null there throws into
                // the catch, which rearms the guard and resumes analysis.
                await _flowDirector.StartWsSpecificUnlockWorkflow(
                    qrCode,
                    _params.WorkstationCredential.Credential,
                    _params.WorkstationCredential.WorkstationModel.WorkstationId,
                    WorkstationName);

                // After the flow returns, analysis resumes only if this scanner page is still
                // showing; otherwise it stays off.
                await ResumeIfStillShowing();
                return;
            }

            IsAnalyzing = true;
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error processing scanned QR code for workstation unlock");
            // Rearming after a failure lets the same code be scanned and tried again.
            _repeatGuard.Rearm();
            IsAnalyzing = true;
        }
    }

    private async Task ResumeIfStillShowing()
    {
        // The page check runs on the main thread because it reads UI state.
        var isStillShowing = await MainThread.InvokeOnMainThreadAsync(() => QrScannerPageHelper.IsShowing(this));
        if (isStillShowing)
        {
            _repeatGuard.Rearm();
            IsAnalyzing = true;
        }
    }

    public override async Task OnNavigatedTo()
    {
        // Only the caller that swaps 0 to 1 goes on; the finally block sets it back to 0 even on
        // early return or exception.
        if (Interlocked.CompareExchange(ref _onNavigatedLock, 1, 0) == 0)
        {
            try
            {
                // If the login page is the top modal in the first window, this method returns
                // without checking permission or starting the scanner.
                var modalStack = Application.Current.Windows[0].Page.Navigation.ModalStack;
                if (modalStack.Count > 0 && modalStack[modalStack.Count - 1] is LoginPage)
                {
                    return;
                }

                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                IsCameraAllowed = (status == PermissionStatus.Granted);

                if (IsCameraAllowed)
                {
                    // The guard is cleared before scanning starts so that a code seen earlier is
                    // accepted again.
                    _repeatGuard.Rearm();
                    IsScanning = true;
                    IsAnalyzing = true;
                }
                else
                {
                    await _popUpsManager.ShowConfirmationPopup(
                        LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                        LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                        LocalizedResources.Instance["Button.Settings"],
                        async () => await OnOpenSettings(),
                        onBackButtonPressed: null,
                        closeIfTappedOutside: false,
                        onClosed: null);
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
        if (parameter is WorkstationUnlockScannerParams scannerParams)
        {
            _params = scannerParams;
            RaisePropertyChanged(nameof(WorkstationName));
            RaisePropertyChanged(nameof(CredentialName));

            _log.LogInformation($"Navigating to workstation unlock scanner for: {WorkstationName}");
        }

        // Permission is requested here; OnNavigatedTo then reads the resulting status.
        IsCameraAllowed = await BarcodeScanning.Methods.AskForRequiredPermissionAsync();
    }

    public override Task OnNavigatedFrom(bool isForwardNavigation)
    {
        // Only analysis stops when the page is left; IsScanning is not changed.
        IsAnalyzing = false;
        return base.OnNavigatedFrom(isForwardNavigation);
    }

    private async Task OnOpenSettings()
    {
        try
        {
            // Popups are closed before the system settings open.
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
