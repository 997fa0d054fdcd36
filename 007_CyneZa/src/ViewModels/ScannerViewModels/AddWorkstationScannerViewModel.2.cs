/*
 * Handles QR scans on the add-workstation scanner page. ScanResultCommand hands each detected
 * barcode set to OnScanned, which looks only at the first result and filters it through a
 * ScannedCodeRepeatGuard. A code with the expected authenticator prefix starts the PC account
 * creation workflow. IsAnalyzing is switched off while a code is handled and switched back on
 * wherever scanning should resume.
 */
using BarcodeScanning;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Resources;
using CyneZa.Utils;
using CyneZa.Utils.QrCode;

namespace CyneZa.ViewModels.ScannerViewModels
{
    public class AddWorkstationScannerViewModel : ViewModelBase
    {
        readonly IFlowsDirector _flowDirector;
        readonly INavigationService _navigationService;
        readonly ILogger<AddWorkstationScannerViewModel> _log;
        readonly ScannedCodeRepeatGuard _repeatGuard = new();

        bool _isAnalyzing;

        public bool IsAnalyzing { get => _isAnalyzing; set => SetProperty(ref _isAnalyzing, value); }
        public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; }
        public Command CancelCommand { get; }

        public AddWorkstationScannerViewModel(
            IFlowsDirector flowDirector,
            INavigationService navigationService,
            ILogger<AddWorkstationScannerViewModel> log)
        {
            _log = log;
            _flowDirector = flowDirector;
            _navigationService = navigationService;

            CancelCommand = new Command(async () => { await Close(); });
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>((result) =>
            {
                // Runs OnScanned on a pool task and discards that task, so the command returns at
                // once and any exception stays on the task.
                _ = Task.Run(async () => { await OnScanned(result); });
            });
        }

        async Task Close()
        {
            await _navigationService.NavigateBack();
        }

        async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                var text = barcodeResults.FirstOrDefault();
                if (text is not null && _repeatGuard.ShouldAccept(text.DisplayValue))
                {
                    // Analysis is paused before the prefix check so no further results are taken
                    // while this one is handled; the non-matching branch turns it back on.
                    IsAnalyzing = false;

                    if (text.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        // Hold is applied before the workflow starts, and the guard is rearmed
                        // afterwards only if this page is still showing.
                        _repeatGuard.Hold(text.DisplayValue);
                        await _flowDirector.StartPCAccountCreationWorkflow(text.DisplayValue);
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
                // On failure the guard is rearmed and analysis is restarted before rethrowing, so
                // scanning does not stay paused.
                _repeatGuard.Rearm();
                IsAnalyzing = true;
                throw;
            }
        }

        async Task ResumeIfStillShowing()
        {
            // The page check is marshalled to the main thread because OnScanned runs on a pool
            // thread; if the workflow has navigated away, analysis stays off.
            var showing = await MainThread.InvokeOnMainThreadAsync(() => QrScannerPageHelper.IsShowing(this));
            if (showing)
            {
                _repeatGuard.Rearm();
                IsAnalyzing = true;
            }
        }

        public override async Task OnNavigatedTo()
        {
            var isAllowed = await Methods.AskForRequiredPermissionAsync();

            _log.LogDebug("Appeared page with QR scanner");

            _repeatGuard.Rearm();
            IsAnalyzing = true;
        }
    }
}
