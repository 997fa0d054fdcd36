/*
 * Handles the first registration step: scanning a registration QR code. OnNavigatingTo must run
 * first, because it sets IsCameraAllowed on the main thread and sets the step count from biometric
 * availability. OnNavigatedTo then shows an info popup once if the camera is allowed, or a
 * camera-access confirmation otherwise. Scans are ignored until that popup disappears, which sets
 * _wasInfoRead and starts analysis. A value with the expected prefix is held in the repeat guard
 * and passed to the flows director's registration workflow. Analysis resumes only if the scanner
 * page is still showing afterwards. Cancel wipes all data and makes the onboarding page the root.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using CyneZa.Popups;
using BarcodeScanning;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels.ScannerViewModels
{


    public class RegistrationScannerViewModel : ViewModelBase
    {
        private readonly ILogger<RegistrationScannerViewModel> _log;
        private readonly IFlowsDirector _flowDirector;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IWipeDataService _wipeDataService;
        private readonly IPopUpsManager _popUpsManager;

        /// <summary>
        /// Used through ShouldAccept before a value is handled, Hold before the workflow starts,
        /// and Rearm when scanning resumes or a scan fails.
        /// </summary>
        private readonly Utils.QrCode.ScannedCodeRepeatGuard _repeatGuard = new();

        /// <summary>
        /// The initial 3 is replaced in OnNavigatingTo with 4 or 5.
        /// </summary>
        private int _countOfSteps = 3;
        private bool _isAnalyzing;
        private bool _isBiometricAvailable;
        private bool _wasInfoDisplayed;
        private bool _wasInfoRead;
        private bool _isCameraAllowed;

        public bool IsAnalyzing
        {
            get { return _isAnalyzing; }
            set { SetProperty(ref _isAnalyzing, value); }
        }

        public int CountOfSteps
        {
            get => _countOfSteps;
            set
            {
                SetProperty(ref _countOfSteps, value);
                // CurrentStep is always 1, but its listeners are still notified each time the step
                // count changes.
                RaisePropertyChanged(nameof(CurrentStep));
            }
        }

        public int CurrentStep
        {
            get => 1;
        }

        public bool IsCameraAllowed
        {
            get => _isCameraAllowed;
            set => SetProperty(ref _isCameraAllowed, value);
        }





        public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; }
        public Command CancelCommand { get; }

        public RegistrationScannerViewModel(IAuthenticationService authenticationService, IWipeDataService wipeDataService,
            IPopUpsManager popUpsManager,
            IFlowsDirector flowDirector, INavigationService navigationService, IDiagnosticService diagnosticService,
            ILogger<RegistrationScannerViewModel> log)
        {
            _authenticationService = authenticationService;
            _wipeDataService = wipeDataService;
            _popUpsManager = popUpsManager;
            _flowDirector = flowDirector;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            // Cancel runs on the thread pool, and the command discards the returned task.
            CancelCommand = new Command(() => Task.Run(Cancel));
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>(async (result) => await OnScanned(result));
        }

        private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                // Scans that arrive before the info popup has disappeared are dropped without
                // changing any state.
                if (!_wasInfoRead) return;

                var result = barcodeResults.FirstOrDefault();

                if (result is not null && _repeatGuard.ShouldAccept(result.DisplayValue))
                {
                    IsAnalyzing = false;

                    if (result.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        // The value stays held through the whole workflow and is released only by
                        // Rearm, either in ResumeIfStillShowing or in the catch.
                        _repeatGuard.Hold(result.DisplayValue);
                        await _flowDirector.StartRegistrationWorkflow(result.DisplayValue);
                        await ResumeIfStillShowing();
                    }
                    else
                    {
                        // A code without the prefix restarts analysis right away, and the guard is
                        // not touched.
                        IsAnalyzing = true;
                    }
                }
            }
            catch
            {
                // On failure the guard is rearmed and analysis restarts so the same code can be
                // scanned again; then the exception goes on to the caller.
                _repeatGuard.Rearm();
                IsAnalyzing = true;
                throw;
            }
        }

        private async Task ResumeIfStillShowing()
        {
            // The showing check is awaited on the main thread. If the workflow has left this page,
            // analysis stays off and the value stays held.
            bool stillShowing = await MainThread.InvokeOnMainThreadAsync(
                () => Utils.QrScannerPageHelper.IsShowing(this));
            if (stillShowing)
            {
                _repeatGuard.Rearm();
                IsAnalyzing = true;
            }
        }



        public override async Task OnNavigatedTo()
        {
            try
            {
                if (IsCameraAllowed)
                {
                    // The popup appears at most once per view model. The flag is set only after
                    // ShowSimplePopup completes.
                    if (!_wasInfoDisplayed)
                    {
                        RegistrationInfoPopup simplePopup = new();
                        // This handler is the only place in this class that enables scanning after
                        // navigation.
                        simplePopup.Disappearing += RegistrationInfoPopup_Disappearing;
                        await _popUpsManager.ShowSimplePopup(simplePopup);

                        _wasInfoDisplayed = true;
                    }
                }
                else
                {
                    // The settings button leads to OnOpenSettings, and the other choice leads to
                    // Cancel, which wipes all data.
                    await _popUpsManager.ShowConfirmationPopup(
                        LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                        LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                        LocalizedResources.Instance["Button.Settings"],
                        OnOpenSettings,
                        Cancel,
                        false);
                }
                _log.LogDebug("Appeared page with QR scanner");
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception OnNavigated invoked");
                _diagnosticService.TrackError(ex);
            }
        }

        private void RegistrationInfoPopup_Disappearing(object sender, EventArgs e)
        {
            // The flag is set before _wasInfoRead, but OnScanned still ignores scans until
            // _wasInfoRead is true.
            IsAnalyzing = true;

            _wasInfoRead = true;
        }




        public override async Task OnNavigatingTo(object parameter)
        {
            // The permission result is assigned inside the main-thread call, so OnNavigatedTo sees
            // it afterwards.
            await MainThread.InvokeOnMainThreadAsync(async () => IsCameraAllowed = await Methods.AskForRequiredPermissionAsync());

            _isBiometricAvailable = await _authenticationService.IsAvailableBiometric();
            // With biometrics available the count becomes 5, otherwise 4; CurrentStep stays 1
            // either way.
            CountOfSteps = _isBiometricAvailable ? 5 : 4;
        }

        private async Task Cancel()
        {
            // Data is wiped before the root page is replaced, so onboarding starts from an empty
            // state.
            await _wipeDataService.WipeAllData();
            await _navigationService.SetRootPage<OnboardingPage>();
        }

        private async Task OnOpenSettings()
        {
            try
            {
                // Open popups are closed before the system settings screen is shown; failures here
                // are only logged and tracked.
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error when opening sytem settings: {exceptionMessage}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }
    }
}
