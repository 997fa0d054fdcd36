/*
 * Scans QR codes to pair a workstation. Each callback takes only the first result and lets
 * RepeatGuard filter repeats. A code with the authenticator link prefix is held and passed to the
 * PC account creation workflow, and scanning resumes afterwards if the page is still showing. Any
 * other code switches analysis straight back on.
 */
using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels.ScannerViewModels
{
    public class AddWorkstationScannerViewModel : ScannerViewModelBase
    {
        readonly IFlowsDirector _flowDirector;
        readonly INavigationService _navigationService;
        readonly ILogger<AddWorkstationScannerViewModel> _log;

        public Command CancelCommand { get; }

        public AddWorkstationScannerViewModel(IFlowsDirector flowDirector, INavigationService navigationService,
            ILogger<AddWorkstationScannerViewModel> log)
        {
            _log = log;
            _flowDirector = flowDirector;
            _navigationService = navigationService;

            CancelCommand = new Command(async () => await Close());
            ScanResultCommand = new Command<IReadOnlySet<BarcodeScanning.BarcodeResult>>((result) =>
            {
                // OnScanned runs on an unawaited thread-pool task, so the scanner callback returns
                // immediately.
                Task.Run(async () => await OnScanned(result));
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
                var barcodeResult = barcodeResults.FirstOrDefault();

                if (barcodeResult is not null &&
                    RepeatGuard.ShouldAccept(barcodeResult.DisplayValue))
                {
                    // Analysis stops before the workflow is awaited, so further frames are not
                    // handled in the meantime.
                    IsAnalyzing = false;

                    if (barcodeResult.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        RepeatGuard.Hold(barcodeResult.DisplayValue);
                        await _flowDirector.StartPCAccountCreationWorkflow(barcodeResult.DisplayValue);
                        await ResumeIfStillShowing();
                    }
                    else
                    {
                        IsAnalyzing = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to handle scanned workstation code");
                // Release the IsAnalyzing lock so the scanner does not get stuck
                ResumeScanning();
                throw;
            }
        }

        public override async Task OnNavigatedTo()
        {
            var isCameraAllowed = await Methods.AskForRequiredPermissionAsync();
            _log.LogDebug($"Appeared page with QR scanner");
            // Scanning resumes on every appearance, after the permission request completes.
            ResumeScanning();
        }
    }
}
