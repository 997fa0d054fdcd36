/*
 * Turns a camera scan into a stored OTP entry. The scan command hands the detected barcodes to
 * OnScanned on a thread-pool task. OnScanned takes the first result and checks it with the QR
 * helper. For an OTP key it reads the secret, issuer, account, period, algorithm and digits,
 * creates the entry, navigates back, shows a toast and reports the new entry count. IsAnalyzing is
 * cleared while a code is handled and set back to true when the code is not an OTP key or any step
 * throws. The cancel and manual-add commands only navigate.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Pages;
using CyneZa.Popups;
using CyneZa.Localization;
using BarcodeScanning;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels.ScannerViewModels
{


    public class OtpScannerViewModel : ViewModelBase
    {
        private readonly IOtpEntriesService _otpEntriesService;
        private readonly IToastsManager _toastsManager;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<OtpScannerViewModel> _log;

        /// <summary>
        /// Every field read from the scanned text goes through this one helper instance.
        /// </summary>
        private readonly Utils.QrCode.OtpQrScannerHelper _qrScannerHelper = new();

        private bool _isAnalyzing;
        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set => SetProperty(ref _isAnalyzing, value);
        }




        public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; }
        public Command CancelCommand { get; }
        public Command AddManuallyCommand { get; }

        public OtpScannerViewModel(IOtpEntriesService otpEntriesService, IToastsManager toastsManager, INavigationService navigationService, IDiagnosticService diagnosticService, ILogger<OtpScannerViewModel> log)
        {
            _otpEntriesService = otpEntriesService;
            _toastsManager = toastsManager;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            CancelCommand = new Command(async () => await Close());
            // OnScanned runs on a thread-pool task that nobody awaits, so the command returns at
            // once; OnScanned catches its own exceptions.
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>((result) => _ = Task.Run(async () => await OnScanned(result)));
            AddManuallyCommand = new Command(async () => await OnAddManually());
        }

        private async Task OnAddManually()
        {
            await _navigationService.NavigateToPage<AddOtpManuallyPage>();
        }

        private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                // Only the first barcode in the set is used; an empty set leaves everything
                // unchanged.
                var result = barcodeResults.FirstOrDefault();

                if (result is not null)
                {
                    IsAnalyzing = false;
                    var isTOTPKey = _qrScannerHelper.IsTOTP(result.DisplayValue);

                    if (isTOTPKey)
                    {
                        var parameters = new OtpParameters();

                        parameters.Secret = _qrScannerHelper.GetSecret(result.DisplayValue);
                        parameters.Issuer = _qrScannerHelper.GetIssuer(result.DisplayValue);
                        parameters.AccountName = _qrScannerHelper.GetAccountName(result.DisplayValue);
                        parameters.Period = _qrScannerHelper.GetPeriod(result.DisplayValue);
                        parameters.HashAlgorithm = _qrScannerHelper.GetAlgorithm(result.DisplayValue);
                        parameters.Digits = (byte)_qrScannerHelper.GetDigits(result.DisplayValue);

                        // Create runs before any navigation, so if it throws the page stays open
                        // and the catch restarts analysis.
                        await _otpEntriesService.Create(parameters);

                        await _navigationService.NavigateBack();
                        _toastsManager.ShowSuccessToast(LocalizedResources.Instance["Toast.Success.Added"], 3000);

                        // Entries are re-read after the create, so with 2 existing entries the
                        // event reports "3".
                        var otpAccounts = await _otpEntriesService.GetAll();
                        _diagnosticService.TrackEvent("OTPCodeAdded", new Dictionary<string, string>
                        {
                            { "CountOfOTPAccounts", otpAccounts.Count().ToString() }
                        });
                    }
                    else
                    {
                        IsAnalyzing = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, while TrackError receives the whole exception.
                _log.LogError(ex.Message);
                _diagnosticService.TrackError(ex);
                IsAnalyzing = true;
            }
        }

        private async Task Close()
        {
            await _navigationService.NavigateBack();
        }
    }
}
