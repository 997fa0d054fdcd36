/*
 * Drives a QR scanner page that picks the workstation whose NFC tag will be programmed.
 * OnNavigatingTo stores the page parameters and asks for camera permission, and OnNavigatedTo then
 * either starts analysis or offers a popup to open Settings or cancel. Each scan goes from
 * OnScanned to HandleScanningResult, which checks the code's prefix, action, workstation id,
 * server URL and Bluetooth connection, queries the server, and then navigates to
 * NfcProgrammingPage. Any failure becomes a LocalizationException, shown as a toast, after which
 * scanning resumes. _parameters, set during navigation, must be in place before a scan is handled.
 */
using BarcodeScanning;
using Valvavan.BLE.Mobile;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils.QrCode;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels.ScannerViewModels;

public class NfcConfigurationScannerViewModel : ViewModelBase
{
    private readonly IPopUpsManager _popUpsManager;
    private readonly IToastsManager _toastsManager;
    private readonly IWebApiClient _webApiClient;
    private readonly BluetoothService _bluetoothService;
    private readonly INavigationService _navigationService;
    private readonly IDiagnosticService _diagnosticService;
    private readonly ILogger<NfcConfigurationScannerViewModel> _log;
    /// <summary>
    /// Reads the action, workstation id and server URL out of the scanned text.
    /// </summary>
    private readonly ValvavanQrScannerHelper _qrScannerHelper = new();

    /// <summary>
    /// Switched off while one scan is handled so that later frames don't start a second handling,
    /// and switched back on after any failure.
    /// </summary>
    private bool _isAnalyzing;
    private bool _isCameraAllowed;

    /// <summary>
    /// Assigned only in OnNavigatingTo, when the parameter has this type; HandleScanningResult
    /// reads ServerUrl, Jwt and NfcProtectionKey from it.
    /// </summary>
    private NfcConfigurationScannerParameters _parameters;

    public bool IsAnalyzing
    {
        get => _isAnalyzing;
        set => SetProperty(ref _isAnalyzing, value);
    }

    public bool IsCameraAllowed
    {
        get => _isCameraAllowed;
        set => SetProperty(ref _isCameraAllowed, value);
    }

    public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; }
    public Command CancelCommand { get; }


    public NfcConfigurationScannerViewModel(IPopUpsManager popUpsManager,
                                            IToastsManager toastsManager,
                                            IWebApiClient webApiClient,
                                            BluetoothService bluetoothService,
                                            INavigationService navigationService,
                                            IDiagnosticService diagnosticService,
                                            ILogger<NfcConfigurationScannerViewModel> log)
    {
        _popUpsManager = popUpsManager;
        _toastsManager = toastsManager;
        _webApiClient = webApiClient;
        _bluetoothService = bluetoothService;
        _navigationService = navigationService;
        _diagnosticService = diagnosticService;
        _log = log;

        // Cancel runs on the thread pool and the command does not wait for it to finish.
        CancelCommand = new Command(() => { Task.Run(Cancel); });

        ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>(async (result) => { await OnScanned(result); });
    }

    /// <summary>
    /// Uses only the first result in the set. An empty set does nothing, and analysis stays on.
    /// </summary>
    private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
    {
        try
        {
            BarcodeResult? barcode = barcodeResults.FirstOrDefault();

            if (barcode is not null)
            {
                // Turned off before the first await so that the scanner stops feeding new codes
                // while this one is processed.
                IsAnalyzing = false;
                var scannedText = barcode.DisplayValue;

                // Text without this exact prefix, including an otherwise valid code, is rejected
                // as the wrong QR code.
                if (scannedText.StartsWith("valvavan://authenticator/?"))
                {
                    string action = _qrScannerHelper.GetAction(scannedText);

                    // Only these three actions are accepted; any other action, including an empty
                    // one, gives WrongQR.
                    if (action == "entrapla" ||
                        action == "la" ||
                        action == "pla")
                    {
                        await HandleScanningResult(scannedText);
                    }
                    else
                    {
                        throw new LocalizationException("NfcConfigurationScannerPage.WrongQR");
                    }
                }
                else
                {
                    throw new LocalizationException("NfcConfigurationScannerPage.WrongQR");
                }
            }
        }
        catch (LocalizationException ex)
        {
            _log.LogError(ex, "Localization exception OnScanned invoked");
            await _toastsManager.ShowErrorToastAsync(ex.Message, "", false, 3000);
            _diagnosticService.TrackError(ex);

            IsAnalyzing = true;
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Exception OnScanned invoked");
            _diagnosticService.TrackError(ex);
            IsAnalyzing = true;
        }
    }

    /// <summary>
    /// Checks run in this order, and the first failure throws a LocalizationException that
    /// OnScanned catches.
    /// </summary>
    private async Task HandleScanningResult(string scannedText)
    {
        string? workstationId = _qrScannerHelper.GetWorkstationId(scannedText);
        if (string.IsNullOrEmpty(workstationId))
        {
            throw new LocalizationException("Error.Registration.WrongQR");
        }

        string? serverUrl = _qrScannerHelper.GetServerUrl(scannedText);
        if (string.IsNullOrEmpty(serverUrl) || !serverUrl.Equals(_parameters.ServerUrl, StringComparison.OrdinalIgnoreCase))
        {
            throw new LocalizationException("NfcConfigurationScannerPage.WrongServer");
        }

        // Guid.Parse is outside the try, so a non-GUID id raises FormatException. That reaches
        // OnScanned's general catch, which shows no toast.
        bool isConnectedToDevice = _bluetoothService.IsConnectedToDevice(Guid.Parse(workstationId));
        if (!isConnectedToDevice)
        {
            throw new LocalizationException("NfcConfigurationScannerPage.WorkstationNotConnected");
        }

        try
        {
            await _popUpsManager.ShowLoadingPopup();
            // The returned state is not used; the call serves to surface ServerActionException for
            // workstations that are missing or not approved.
            await _webApiClient.GetWorkstationStateRequest(_parameters.ServerUrl, _parameters.Jwt, workstationId);
            var parameters = new NfcProgrammingParameters(workstationId, _parameters.NfcProtectionKey);
            await _popUpsManager.CloseLoadingPopup();
            await _navigationService.NavigateToPage<NfcProgrammingPage>(parameters, removePreviousPagesFromStack: true);
        }
        catch (ServerActionException ex) when (ex.ErrorCode == "workstation_not_found")
        {
            _log.LogError(ex, "Workstation not found on server");
            throw new LocalizationException("Exception.NfcWorkstationNotFound");
        }
        catch (ServerActionException ex) when (ex.ErrorCode == "workstation_not_approved")
        {
            _log.LogError(ex, "Workstation not approved on server");
            throw new LocalizationException("Exception.NfcWorkstationNotApproved");
        }
        catch(Exception ex)
        {
            _log.LogError(ex, "Exception when checking workstation");
            throw new LocalizationException("Exception.Generic");
        }
        finally
        {
            // Runs on every path, so the popup is closed even when the try closed it already
            // before navigating.
            await _popUpsManager.CloseLoadingPopup();
        }
    }

    /// <summary>
    /// IsCameraAllowed comes from the permission request in OnNavigatingTo.
    /// </summary>
    public override async Task OnNavigatedTo()
    {
        try
        {
            if (IsCameraAllowed)
            {
                IsAnalyzing = true;
            }
            else
            {
                await _popUpsManager.ShowConfirmationPopup(
                    title: LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                    description: LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                    buttonOkText: LocalizedResources.Instance["Button.Settings"],
                    action: OnOpenSettings,
                    astion2: Cancel);
            }

            // Logged whether or not permission was granted.
            _log.LogDebug("Appeared page with QR scanner");
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Exception OnNavigated invoked");
            _diagnosticService.TrackError(ex);
        }
    }

    /// <summary>
    /// The permission request runs on the main thread. The bool that the lambda returns is
    /// discarded, and the result is kept only in IsCameraAllowed.
    /// </summary>
    public override async Task OnNavigatingTo(object? parameter)
    {
        if(parameter is NfcConfigurationScannerParameters p)
        {
            _parameters = p;
        }

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var result = await BarcodeScanning.Methods.AskForRequiredPermissionAsync();
            return IsCameraAllowed = result;
        });
    }

    /// <summary>
    /// Closes the scanner page and pops the modal stack as well.
    /// </summary>
    private async Task Cancel()
    {
        await _navigationService.Close<NfcConfigurationScannerPage>(popModalStack: true);
    }

    /// <summary>
    /// Popups are closed before the system settings screen opens, so none stays open over the app.
    /// </summary>
    private async Task OnOpenSettings()
    {
        try
        {
            await _popUpsManager.CloseAllPopups();
            AppInfo.Current.ShowSettingsUI();
        }
        catch(Exception ex)
        {
            _log.LogError("Error when opening system settings: {exceptionMessage}", ex.Message);
            _diagnosticService.TrackError(ex);
        }
    }

    /// <summary>
    /// Stops analysis when the page is left, whether forward or back.
    /// </summary>
    public override Task OnNavigatedFrom(bool isForwardNavigation)
    {
        IsAnalyzing = false;
        return base.OnNavigatedFrom(isForwardNavigation);
    }
}
