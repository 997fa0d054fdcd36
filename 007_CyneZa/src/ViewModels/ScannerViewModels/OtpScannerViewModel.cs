using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages;
using CyneZa.Utils.QrCode;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels.ScannerViewModels
{
    /// <summary>
    /// Reads OTP QR codes off the camera on a background task and saves each as an account. It
    /// closes the page on success and resumes scanning after a rejection or failure.
    /// </summary>
    public class OtpScannerViewModel : ScannerViewModelBase
    {
        // Считывает QR коды с OTP и добавляет их в список OTP-аккаунтов
        private readonly IOtpEntriesService _otpEntriesService;
        private readonly IToastsManager _toastsManager;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<OtpScannerViewModel> _log;

        private readonly OtpQrScannerHelper _qrScannerHelper = new OtpQrScannerHelper();

        // Section: One scan at a time flight guard.
        /// <summary>
        /// Restricts the scanning process so that only one QR code can be processed at a time and not multiple codes simultaneously.
        /// </summary>
        /// <remarks>0 = can scan next item; 1 = currently scanning => can't scan next item</remarks>
        private int _scanInFlight;
        // End Section: One scan at a time flight guard.

        // Section: OTP QR add flow toasts.
        private const string NOT_OTP_CODE_TOAST = "Toast.Error.NotOtpQrCode";
        private const string FAILED_TOAST = "Toast.Error.Failed";
        // End Section: OTP QR add flow toasts.

        public Command CancelCommand { get; }
        public Command AddManuallyCommand { get; }

        public OtpScannerViewModel(
            IOtpEntriesService otpEntriesService,
            IToastsManager toastsManager,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger<OtpScannerViewModel> log)
        {
            _otpEntriesService = otpEntriesService;
            _toastsManager = toastsManager;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            CancelCommand = new Command(async () => await Close());
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>((result) =>
            {
                // Not awaited, so the camera callback returns at once and further results can
                // arrive while a scan is still being handled; _scanInFlight guards against that.
                _ = Task.Run(async () => await OnScanned(result));
            });
            AddManuallyCommand = new Command(async () => await OnAddManually());
        }

        public override Task OnNavigatedTo()
        {
            // Re-arming here lets a code held by the repeat guard be scanned again after returning
            // to this page, for example from the manual add page.
            ResumeScanning();
            return base.OnNavigatedTo();
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // Pause barcode scanning when page is navigated "from" for performance reasons, as it is still in the navigation stack (required for correct back navigation).
            IsAnalyzing = false;

            return base.OnNavigatedFrom(isForwardNavigation);
        }

        private async Task OnAddManually()
        {
            await _navigationService.NavigateToPage<AddOtpManuallyPage>(null, true, false);
        }

        private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            if (barcodeResults?.FirstOrDefault() is not { } scannedCode)
                return;

            // Serialize: the command does not wait for the scan to finish, so a second hit while the first is still running would re-store the same code and spawn duplicate tokens.
            if (Interlocked.CompareExchange(ref _scanInFlight, 1, 0) != 0)
                return;

            // PII: the otpauth URI embeds the secret, so it is never logged.
            string scannedText = scannedCode.DisplayValue;
            string scheme = OtpQrScannerHelper.GetSchemeForLog(scannedText);

            try
            {
                // This check sits inside the try so the finally below clears _scanInFlight even
                // when a repeat is dropped.
                if (!RepeatGuard.ShouldAccept(scannedText))
                    return;

                // Pause scanning before doing anything else.
                IsAnalyzing = false;

                // Hold the same code after pausing/resuming, to avoid duplicate scans of the same code.
                RepeatGuard.Hold(scannedText);

                // Parsing errors are reported as "not an OTP code". Only once parsing has
                // succeeded does the toast switch to the generic failure.
                string failureToast = NOT_OTP_CODE_TOAST;
                try
                {
                    if (!_qrScannerHelper.IsTOTP(scannedText))
                    {
                        await Reject(scheme, "unsupported-scheme");
                        return;
                    }

                    string secret = _qrScannerHelper.GetSecret(scannedText);
                    if (string.IsNullOrWhiteSpace(secret))
                    {
                        await Reject(scheme, "missing-secret");
                        return;
                    }

                    var otpParameters = ReadOtpParameters(scannedText, secret);

                    // From here on any exception comes from saving the account, not from the
                    // scanned code.
                    failureToast = FAILED_TOAST;
                    await _otpEntriesService.Create(otpParameters);
                }
                catch (Exception e)
                {
                    _log.LogError(e, "OTP QR scan: scheme={Scheme}, outcome=failed", scheme);
                    _diagnosticService.TrackError(e);

                    _toastsManager.ShowErrorToast(LocalizedResources.Instance[failureToast], "", false, 3000);
                    // The page may have closed while this background task ran, so scanning resumes
                    // only if it is still on screen.
                    await ResumeIfStillShowing();
                    return;
                }

                _log.LogInformation("OTP QR scan: scheme={Scheme}, outcome=added", scheme);
                // Runs outside the inner try, so a navigation error after a successful save never
                // shows the failure toast; CloseAfterAdding handles its own errors.
                await CloseAfterAdding();
            }
            finally
            {
                // Clears the flag on every path, including the early returns; otherwise every
                // later scan would be ignored.
                Interlocked.Exchange(ref _scanInFlight, 0);
            }
        }

        private Models.OtpParameters ReadOtpParameters(string scannedText, string secret)
        {
            return new Models.OtpParameters
            {
                Secret = secret,
                Issuer = _qrScannerHelper.GetIssuer(scannedText),
                AccountName = _qrScannerHelper.GetAccountName(scannedText),
                Period = _qrScannerHelper.GetPeriod(scannedText),
                HashAlgorithm = _qrScannerHelper.GetAlgorithm(scannedText),
                Digits = (byte)_qrScannerHelper.GetDigits(scannedText)
            };
        }

        /// <summary>
        /// Logs only the scheme and the reason, never the scanned text, which holds the secret.
        /// </summary>
        private async Task Reject(string scheme, string outcome)
        {
            _log.LogInformation("OTP QR scan: scheme={Scheme}, outcome={Outcome}", scheme, outcome);

            _toastsManager.ShowErrorToast(LocalizedResources.Instance[NOT_OTP_CODE_TOAST], "", false, 3000);
            await ResumeIfStillShowing();
        }

        /// <summary>
        /// Each step has its own try so a failed navigation or metric report neither hides nor
        /// undoes the saved account.
        /// </summary>
        private async Task CloseAfterAdding()
        {
            try
            {
                await _navigationService.NavigateBack();
            }
            catch (Exception e)
            {
                _log.LogError(e, "OTP QR scan: account added, closing the scanner failed");
                _diagnosticService.TrackError(e);
            }

            // The account is saved, so this confirmation fires whether or not the navigation above succeeded.
            _toastsManager.ShowSuccessToast(LocalizedResources.Instance["Toast.Success.Added"], 3000);

            try
            {
                // Read after Create, so the count includes the account just added.
                var allAccounts = await _otpEntriesService.GetAll();
                _diagnosticService.TrackEvent("OTPCodeAdded", new Dictionary<string, string>
                {
                    { "CountOfOTPAccounts", allAccounts.Count().ToString() }
                });
            }
            catch (Exception e)
            {
                // A reporting failure is only logged; the user already saw the success toast.
                _log.LogError(e, "Failed to report an added OTP account");
            }
        }

        private async Task Close()
        {
            await _navigationService.NavigateBack();
        }
    }
}
