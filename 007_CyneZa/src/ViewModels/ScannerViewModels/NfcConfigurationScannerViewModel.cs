/*
 * Runs a camera QR scan that picks a workstation for NFC programming. OnNavigatingTo stores the
 * scanner parameters and asks for camera permission, and OnNavigatedTo then either starts analysis
 * or offers a popup to open settings or cancel. Each scan pauses analysis and checks the link
 * prefix and action. It then checks the workstation id, the server URL against the stored
 * parameters and the Bluetooth connection, asks the server for the workstation state, and
 * navigates to the programming page. Failures are logged and tracked, localized ones are also
 * shown as a toast, and analysis restarts.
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

namespace CyneZa.ViewModels.ScannerViewModels
{
    public class NfcConfigurationScannerViewModel : ScannerViewModelBase
    {
        private readonly IPopUpsManager _popUpsManager;
        private readonly IToastsManager _toastsManager;
        private readonly IWebApiClient _webApiClient;
        private readonly BluetoothService _bluetoothService;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<NfcConfigurationScannerViewModel> _log;

        private bool _isCameraAllowed;
        /// <summary>
        /// Assigned in OnNavigatingTo only when the parameter has this type; HandleScanningResult
        /// later reads its ServerUrl, Jwt and NfcProtectionKey, so navigation must supply it before
        /// a scan completes.
        /// </summary>
        private NfcConfigurationScannerParameters _parameters;

        /// <summary>
        /// Parses the scanned link into the action, workstation id and server URL that OnScanned
        /// and HandleScanningResult check.
        /// </summary>
        private readonly ValvavanQrScannerHelper _qrScannerHelper = new ValvavanQrScannerHelper();

        public bool IsCameraAllowed
        {
            get => _isCameraAllowed;
            set => SetProperty(ref _isCameraAllowed, value);
        }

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

            // Cancel is started with Task.Run and its task is not awaited, so the command returns
            // before the page closes.
            CancelCommand = new Command(() => Task.Run(Cancel));

            // Receives every barcode found in one camera frame; OnScanned handles the set.
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>(async (result) => await OnScanned(result));
        }

        private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                // Only the first barcode of the set is used; an empty set does nothing and leaves
                // analysis running.
                var barcodeResult = barcodeResults.FirstOrDefault();
                if (barcodeResult is not null)
                {
                    // Stop scanning
                    IsAnalyzing = false;

                    var scannedText = barcodeResult.DisplayValue;
                    // Any text without this exact prefix counts as a wrong QR code.
                    if (scannedText.StartsWith("valvavan://authenticator/?"))
                    {
                        string action = _qrScannerHelper.GetAction(scannedText);

                        // Only these three actions start programming. Any other valvavan link
                        // shows WrongQR and scanning restarts.
                        if (action == "entrapla" || action == "la" || action == "pla")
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
                // Only localized errors reach the user as a toast; the message comes from the
                // exception.
                await _toastsManager.ShowErrorToastAsync(ex.Message, "", false, 3000);

                _diagnosticService.TrackError(ex);
                IsAnalyzing = true; // Restart analyzing
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and tracked but show nothing, so the user only sees
                // the scanner resume.
                _log.LogError(ex, "Exception OnScanned invoked");

                _diagnosticService.TrackError(ex);
                IsAnalyzing = true; // Restart analyzing
            }
        }

        private async Task HandleScanningResult(string scannedText)
        {
            // A link with no workstation id is rejected with a registration error text rather than
            // the scanner page's WrongQR text.
            var workstationId = _qrScannerHelper.GetWorkstationId(scannedText);

            if (string.IsNullOrEmpty(workstationId))
                throw new LocalizationException($"Error.Registration.WrongQR");

            var serverUrl = _qrScannerHelper.GetServerUrl(scannedText);

            if (string.IsNullOrEmpty(serverUrl) || !serverUrl.Equals(_parameters.ServerUrl, StringComparison.OrdinalIgnoreCase))
                throw new LocalizationException($"NfcConfigurationScannerPage.WrongServer");

            // A workstation id that is not a GUID makes Guid.Parse throw FormatException, which is
            // not localized and falls into OnScanned's general catch without a toast.
            bool isWorkstationConnected = _bluetoothService.IsConnectedToDevice(Guid.Parse(workstationId));

            // These checks run before the try block, so their errors go straight to OnScanned and
            // no loading popup has been opened yet.
            if (!isWorkstationConnected)
                throw new LocalizationException("NfcConfigurationScannerPage.WorkstationNotConnected");

            try
            {
                await _popUpsManager.ShowLoadingPopup();

                // The response is not used; the call acts as a check, and server errors are mapped
                // by the catch clauses below.
                await _webApiClient.GetWorkstationStateRequest(_parameters.ServerUrl, _parameters.Jwt, workstationId);

                var parameters = new NfcProgrammingParameters(workstationId, _parameters.NfcProtectionKey);

                // The popup is closed before navigating, and the finally block closes it once more
                // on every path.
                await _popUpsManager.CloseLoadingPopup();
                await _navigationService.NavigateToPage<NfcProgrammingPage>(parameters, true, false);
            }
            catch (ServerActionException ex) when(ex.ErrorCode == "workstation_not_found")
            {
                _log.LogError(ex, "Workstation not found on server");
                // An exception thrown inside a catch clause is not caught by the later clauses of
                // the same try, so this localized message reaches OnScanned unchanged.
                throw new LocalizationException("Exception.NfcWorkstationNotFound");
            }
            catch (ServerActionException ex) when(ex.ErrorCode == "workstation_not_approved")
            {
                _log.LogError(ex, "Workstation not approved on server");
                throw new LocalizationException("Exception.NfcWorkstationNotApproved");
            }
            catch (Exception ex)
            {
                // Any other failure, including one from navigation, is replaced by the generic
                // localized message.
                _log.LogError(ex, $"Exception when checking workstation");
                throw new LocalizationException("Exception.Generic");
            }
            finally
            {
                await _popUpsManager.CloseLoadingPopup();
            }
        }

        public override async Task OnNavigatedTo()
        {
            try
            {
                // No camera permission granted
                if (!IsCameraAllowed)
                {
                    // Settings runs OnOpenSettings; the other choice runs Cancel, which closes the
                    // scanner page.
                    await _popUpsManager.ShowConfirmationPopup(LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                                                               LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                                                               LocalizedResources.Instance["Button.Settings"], OnOpenSettings, Cancel);
                }
                else
                {
                    // Existing permission granted -> start scanning
                    IsAnalyzing = true;
                }

                _log.LogDebug($"Appeared page with QR scanner");
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception OnNavigated invoked");

                _diagnosticService.TrackError(ex);
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is NfcConfigurationScannerParameters scanningParameters)
            {
                _parameters = scanningParameters;
            }

            // Permission is requested on the main thread, and the result is stored in
            // IsCameraAllowed, which OnNavigatedTo reads to decide whether to scan.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                bool allowed = await Methods.AskForRequiredPermissionAsync();
                return IsCameraAllowed = allowed;
            });
        }

        private async Task Cancel()
        {
            await _navigationService.Close<NfcConfigurationScannerPage>(true);
        }

        private async Task OnOpenSettings()
        {
            try
            {
                // Open popups are closed before the app hands over to the system settings screen.
                await _popUpsManager.CloseAllPopups();

                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the exception object.
                _log.LogError("Error when opening system settings: {exceptionMessage}", ex.Message);

                _diagnosticService.TrackError(ex);
            }
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // Camera analysis stops whenever the page is left, whether by forward or backward
            // navigation.
            IsAnalyzing = false;

            return base.OnNavigatedFrom(isForwardNavigation);
        }
    }
}
