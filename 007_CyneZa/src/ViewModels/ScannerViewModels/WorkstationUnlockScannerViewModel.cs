using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Pages.PinPages;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels.ScannerViewModels
{
    /// <summary>
    /// Scanner page that starts the unlock workflow for one workstation and credential, both taken
    /// from the WorkstationUnlockScannerParams passed in OnNavigatingTo.
    /// </summary>
    public class WorkstationUnlockScannerViewModel : ScannerViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ILogger<WorkstationUnlockScannerViewModel> _log;
        private readonly IFlowsDirector _flowDirector;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IDiagnosticService _diagnosticService;

        private bool _isScanning;
        private bool _isCameraAllowed;


        private WorkstationUnlockScannerParams _params;

        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        public bool IsCameraAllowed
        {
            get => _isCameraAllowed;
            set => SetProperty(ref _isCameraAllowed, value);
        }

        /// <summary>
        /// These fall back to an empty string until parameters arrive, so bindings never receive
        /// null.
        /// </summary>
        public string WorkstationName => _params?.WorkstationCredential?.WorkstationModel?.DesktopName ?? string.Empty;
        public string CredentialName => _params?.WorkstationCredential?.Credential?.DisplayLogin ?? string.Empty;

        /// <summary>
        /// Set to 1 while OnNavigatedTo runs, so overlapping calls return at once instead of
        /// running setup twice.
        /// </summary>
        private int _onNavigatedLock = 0;

        public Command CancelCommand { get; }

        public WorkstationUnlockScannerViewModel(
            IFlowsDirector flowDirector,
            IPopUpsManager popUpsManager,
            IDiagnosticService diagnosticService,
            INavigationService navigationService,
            ILogger<WorkstationUnlockScannerViewModel> log)
            : base()
        {
            _flowDirector = flowDirector;
            _popUpsManager = popUpsManager;
            _diagnosticService = diagnosticService;
            _navigationService = navigationService;
            _log = log;
            CancelCommand = new Command(async () => await Close());
            ScanResultCommand = new(async (result) => await OnScanned(result));
        }

        private async Task Close()
        {
            await _navigationService.NavigateBack();
        }

        private async Task OnScanned(IReadOnlySet<BarcodeResult> barcodeResults)
        {
            try
            {
                var barcodeResult = barcodeResults.FirstOrDefault();
                if (barcodeResult != null && RepeatGuard.ShouldAccept(barcodeResult.DisplayValue))
                {
                    // Analysis stops before any await, so frames arriving during the workflow
                    // cannot start a second one.
                    IsAnalyzing = false;

                    if (barcodeResult.DisplayValue.StartsWith("valvavan://authenticator/?"))
                    {
                        RepeatGuard.Hold(barcodeResult.DisplayValue);
                        _log.LogInformation($"QR code scanned for workstation unlock: {WorkstationName}");
                        // _params must have been set by OnNavigatingTo; if it was not, this throws
                        // and the catch below resumes scanning.
                        await _flowDirector.StartWsSpecificUnlockWorkflow(
                            barcodeResult.DisplayValue, 
                            _params.WorkstationCredential.Credential, 
                            _params.WorkstationCredential.WorkstationModel.WorkstationId, 
                            WorkstationName);
                        await ResumeIfStillShowing();
                    }
                    else
                    {
                        // A code without the expected prefix is ignored and analysis continues
                        // straight away.
                        IsAnalyzing = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error processing scanned QR code for workstation unlock");
                // After any failure, scanning resumes so the user can scan again.
                ResumeScanning();
            }
        }

        public override async Task OnNavigatedTo()
        {
            if (Interlocked.CompareExchange(ref _onNavigatedLock, 1, 0) == 0)
            {
                try
                {
                    #region Open workstation unlock scanner from LoginPage after successfull unlock
                    // When LoginPage is the top modal, camera setup is skipped. Windows[0] assumes
                    // at least one window exists.
                    if (Application.Current.Windows[0].Page.Navigation.ModalStack.Count > 0
                        && Application.Current.Windows[0].Page.Navigation.ModalStack[^1] is LoginPage)
                    {
                        // Returning here still runs the finally block, so the flag is released.
                        return;
                    }
                    #endregion

                    // This only checks the permission; the request happens in OnNavigatingTo.
#if IOS
                    var cameraPermissionStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
#else
                    // The stand-in camera needs no permission.
                    var cameraPermissionStatus = PermissionStatus.Granted;
#endif
                    IsCameraAllowed = cameraPermissionStatus == PermissionStatus.Granted;

                    if (IsCameraAllowed)
                    {
                        IsScanning = true;
                        ResumeScanning();
                    }
                    else
                    {
                        await _popUpsManager.ShowConfirmationPopup(
                            LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                            LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                            LocalizedResources.Instance["Button.Settings"],
                            OnOpenSettings);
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
            if (parameter is WorkstationUnlockScannerParams param)
            {
                _params = param;
                RaisePropertyChanged(nameof(WorkstationName));
                RaisePropertyChanged(nameof(CredentialName));

                _log.LogInformation($"Navigating to workstation unlock scanner for: {WorkstationName}");
            }

            // This runs even when the parameter is not a WorkstationUnlockScannerParams, so the
            // permission is asked on every navigation here.
            IsCameraAllowed = await BarcodeScanning.Methods.AskForRequiredPermissionAsync();
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // Stops analysis while the page is hidden, so no scan can start a workflow from a page
            // the user has left.
            IsAnalyzing = false;
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        private async Task OnOpenSettings()
        {
            try
            {
                // Popups are closed before the switch to system settings, so none is still open
                // when the user returns.
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError($"Error when opening system settings: {{exceptionMessage}}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }
    }
}
