/*
 * Drives the registration QR scanner through camera permission, a one-time info popup, and
 * scanning. OnNavigatingTo requests camera permission and sets the step count from biometric
 * availability. OnNavigatedTo then shows either the info popup or a camera-access prompt. Scans
 * are ignored until the popup has closed. A code with the expected registration prefix starts the
 * registration workflow, and scanning resumes afterwards if this page is still on screen.
 * Cancelling wipes all stored data and makes the onboarding page the new root.
 */
using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Popups;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.ViewModels.ScannerViewModels
{
    public class RegistrationScannerViewModel : ScannerViewModelBase
    {
        // This class is responsible for reading/scaning the registration QR code and starting the registration workflow
        private readonly ILogger<RegistrationScannerViewModel> _log;
        private readonly IFlowsDirector _flowDirector;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IWipeDataService _wipeDataService;
        private readonly IPopUpsManager _popUpsManager;

        private int _countOfSteps = 3; // After biometrics availability is checked, it will be changed to 4 or 5
        public int CountOfSteps
        {
            get => _countOfSteps;
            set
            {
                // Also raises a change for CurrentStep so bindings that combine both values
                // refresh together; CurrentStep itself always stays 1.
                SetProperty(ref _countOfSteps, value);
                RaisePropertyChanged(nameof(CurrentStep));
            }
        }

        public int CurrentStep => 1;

        private bool _isBiometricAvailable;
        /// <summary>
        /// Set once the popup has been shown, so it is never shown twice for this view model.
        /// </summary>
        private bool _wasInfoDisplayed;
        /// <summary>
        /// Set only by the popup's Disappearing handler; OnScanned drops every result while this is
        /// false.
        /// </summary>
        private bool _wasInfoRead;
        private bool _isCameraAllowed;
        public bool IsCameraAllowed { get => _isCameraAllowed; set => SetProperty(ref _isCameraAllowed, value); }

        public Command CancelCommand { get; }

        public RegistrationScannerViewModel(
            IAuthenticationService authenticationService,
            IWipeDataService wipeDataService,
            IPopUpsManager popUpsManager,
            IFlowsDirector flowDirector,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger<RegistrationScannerViewModel> log)
        {
            _authenticationService = authenticationService;
            _wipeDataService = wipeDataService;
            _popUpsManager = popUpsManager;
            _flowDirector = flowDirector;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            CancelCommand = new Command(() =>
            {
                // Runs on a thread-pool task, so the command returns at once while data is wiped
                // and the root page is replaced.
                _ = Task.Run(Cancel);
            });
            // OnScanned catches its own exceptions, so this async handler does not let a failed
            // scan escape.
            ScanResultCommand = new Command<IReadOnlySet<BarcodeResult>>(async (result) =>
            {
                await OnScanned(result);
            });
        }

        private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                // Only after INFO is read
                if (!_wasInfoRead)
                    return;

                // Only the first detected code is considered, and codes the repeat guard is still
                // holding are skipped.
                if (barcodeResults.FirstOrDefault() is { } result && RepeatGuard.ShouldAccept(result.DisplayValue))
                {
                    // Pauses analysis before any awaiting, so detections that arrive while the
                    // workflow runs start no second workflow.
                    IsAnalyzing = false;
                    
                    if (result.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        // Hold the identical code suppressed.
                        RepeatGuard.Hold(result.DisplayValue);

                        await _flowDirector.StartRegistrationWorkflow(result.DisplayValue);
                        
                        // The workflow may leave this page; scanning resumes only if the page is
                        // still showing when it returns.
                        await ResumeIfStillShowing();
                    }
                    else
                    {
                        // A code without the prefix is ignored with no hold or message, and
                        // analysis restarts at once.
                        IsAnalyzing = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Resumes scanning and clears the repeat guard before logging, so an error
                // never leaves the scanner paused.
                ResumeScanning();
                _log.LogError(e, "Exception while handling scanned code");
                _diagnosticService.TrackError(e);
            }
        }

        public override async Task OnNavigatedTo()
        {
            try
            {
                // If the scanner appeared for the first time, then we try to display an INFO popup
                if (IsCameraAllowed)
                {
                    if (!_wasInfoDisplayed)
                    {
                        var popup = new RegistrationInfoPopup();
                        popup.Disappearing += RegistrationInfoPopup_Disappearing;
                        // The Disappearing handler is attached before showing, so closing the
                        // popup is what enables scanning.
                        await _popUpsManager.ShowSimplePopup(popup);

                        _wasInfoDisplayed = true;
                    }
                    else if (_wasInfoRead)
                    {
                        // Back from the operation page (cancelled or failed): scanning resumes.
                        ResumeScanning();
                    }
                }
                else
                {
                    // Camera denied: the settings choice closes all popups and opens system
                    // settings, and the other choice runs Cancel, which wipes data and returns to
                    // onboarding.
                    await _popUpsManager.ShowConfirmationPopup(LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"], LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"], LocalizedResources.Instance["Button.Settings"], async () => await OnOpenSettings(), async () => await Cancel(), false);
                }

                _log.LogDebug("Appeared page with QR scanner");
            }
            catch (Exception e)
            {
                _log.LogError(e, "Exception OnNavigated invoked");
                _diagnosticService.TrackError(e);
            }
        }

        private void RegistrationInfoPopup_Disappearing(object sender, EventArgs e)
        {
            // After read INFO popup we will start scanning
            IsAnalyzing = true;
            _wasInfoRead = true;
        }

        public override async Task OnNavigatingTo(object? parameter)
        {
            // The permission request runs on the main thread; OnNavigatedTo branches on the
            // IsCameraAllowed value stored here.
            await MainThread.InvokeOnMainThreadAsync(async () => IsCameraAllowed = await BarcodeScanning.Methods.AskForRequiredPermissionAsync());
            _isBiometricAvailable = await _authenticationService.IsAvailableBiometric();

            // Example: with biometrics available the flow has 5 steps, otherwise 4, replacing the
            // initial 3.
            CountOfSteps = _isBiometricAvailable ? 5 : 4;
        }

        private async Task Cancel()
        {
            // Data is wiped before the root page changes, so onboarding starts from an empty
            // state.
            await _wipeDataService.WipeAllData();
            await _navigationService.SetRootPage<Pages.OnboardingPage>();
        }

        private async Task OnOpenSettings()
        {
            try
            {
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception e)
            {
                // Only the exception message is logged here; the full exception goes to the
                // diagnostic service.
                _log.LogError("Error when opening sytem settings: {exceptionMessage}", e.Message);
                _diagnosticService.TrackError(e);
            }
        }
    }
}
