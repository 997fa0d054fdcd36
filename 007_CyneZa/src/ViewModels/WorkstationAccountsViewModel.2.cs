/*
 * Shows a list of workstation accounts and their credentials, and keeps each account's Bluetooth
 * connection, logon, busy and will-lock flags in step with the Bluetooth service, the
 * operation-state service, the radio monitor and app sleep/resume events. On navigation,
 * LoadWorkstations rebuilds Accounts and computes the flags, and then SubscribeBleEvents attaches
 * the event handlers. OnClosing detaches them, and an interlocked flag makes repeated subscribe or
 * unsubscribe calls no-ops. Event handlers post their work to the main thread before touching
 * Accounts. Commands open the details, add-by-scan or QR-unlock pages, or start a BLE
 * connect-and-unlock or a disconnect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using BarcodeScanning;
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Helpers;
using Valvavan.BLE.Mobile.Interface;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels
{
    public class WorkstationAccountsViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IPopUpsManager _popUpsManager;
        readonly IWorkstationAccountsService _accountsService;
        readonly IDiagnosticService _diagnosticService;
        readonly BluetoothService _bluetoothService;
        readonly IBluetoothRadioMonitor _bluetoothRadioMonitor;
        readonly IWorkstationBleOperationsService _bleOperationsService;
        readonly IWorkstationOperationStateService _operationState;
        readonly IToastsManager _toastsManager;
        readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        readonly ILogger<WorkstationAccountsViewModel> _log;
        ObservableCollection<WorkstationAccountModel> _accounts;
        bool _isEmptyList;
        /// <summary>
        /// Holds 0 or 1 and is an int rather than a bool so that TryMarkSubscribed and
        /// TryMarkUnsubscribed can flip it atomically with Interlocked.CompareExchange.
        /// </summary>
        int _isSubscribedToEvents;
        /// <summary>
        /// Backing field for IsBleUnlockButtonVisible; SyncBleUnlockUiVisibilityToCredentials reads
        /// it directly when copying the value onto credentials.
        /// </summary>
        bool _isBleUnlockButtonVisible;

        public ObservableCollection<WorkstationAccountModel> Accounts
        {
            get { return _accounts; }
            set
            {
                SetProperty(ref _accounts, value);
                // IsEmptyList is derived only when a new collection is assigned, so adding or
                // removing items on the existing collection does not update it; LoadWorkstations
                // always passes a non-null collection.
                IsEmptyList = value.Count == 0;
            }
        }
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }

        public bool IsBleUnlockButtonVisible
        {
            get { return _isBleUnlockButtonVisible; }
            private set
            {
                // SetProperty returns false when the value is unchanged, and then credentials are
                // not re-synced here; RefreshBleUnlockUiVisibilityAsync covers that case by
                // calling the sync method itself.
                if (!SetProperty(ref _isBleUnlockButtonVisible, value))
                    return;

                SyncBleUnlockUiVisibilityToCredentials();
            }
        }

        public ICommand ItemSelectedCommand { get; }

        public ICommand CreateCommand { get; }

        public ICommand QrUnlockCommand { get; }

        public ICommand UnlockCommand { get; }

        public ICommand DisconnectCommand { get; }

        public WorkstationAccountsViewModel(
            INavigationService navigationService,
            IPopUpsManager popUpsManager,
            IWorkstationAccountsService accountsService,
            IDiagnosticService diagnosticService,
            BluetoothService bluetoothService,
            IBluetoothRadioMonitor bluetoothRadioMonitor,
            IWorkstationBleOperationsService bleOperationsService,
            IWorkstationOperationStateService operationState,
            IToastsManager toastsManager,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            ILogger<WorkstationAccountsViewModel> log)
        {
            _navigationService = navigationService;
            _popUpsManager = popUpsManager;
            _accountsService = accountsService;
            _diagnosticService = diagnosticService;
            _bluetoothService = bluetoothService;
            _bluetoothRadioMonitor = bluetoothRadioMonitor;
            _bleOperationsService = bleOperationsService;
            _operationState = operationState;
            _toastsManager = toastsManager;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _log = log;

            // Each command runs its handler from an async lambda; OnItemSelected, OnQrUnlock and
            // OnUnlock catch and log their own exceptions.
            CreateCommand = new Command(async () => await Create());
            ItemSelectedCommand = new Command<WorkstationCredentialParams>(async (WorkstationCredentialParams param) => await OnItemSelected(param));
            QrUnlockCommand = new Command<WorkstationCredentialParams>(async (WorkstationCredentialParams param) => await OnQrUnlock(param));
            UnlockCommand = new Command<WorkstationCredentialParams>(async (WorkstationCredentialParams param) => await OnUnlock(param));
            DisconnectCommand = new Command<WorkstationAccountModel>(async (WorkstationAccountModel account) => await OnDisconnect(account));
        }

        async Task OnItemSelected(WorkstationCredentialParams param)
        {
            try
            {
                // The command parameter comes from the bound item, so a missing credential or
                // workstation only logs a warning and navigates nowhere.
                if (param == null || param.Credential == null || param.WorkstationModel == null)
                {
                    _log.LogWarning("Item selected with null parameters");
                    return;
                }

                _log.LogInformation($"Opening details for workstation: {param.WorkstationModel.DesktopName}, User: {param.Credential.DisplayLogin}");

                // The credential's runtime type picks the page: VSC credentials open the info
                // page, password-based ones open the edit page, and any other type does nothing.
                if (param.Credential is VscWsCredentialsModel vscCredential)
                {
                    await _navigationService.NavigateToPage<VscCredentialsInfoPage>(parameter: param);
                }
                else if (param.Credential is PasswordBasedWsCredentialsModel passwordCredential)
                {
                    await _navigationService.NavigateToPage<EditWorkstationAccountPage>(parameter: param);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while opening workstation account details page");
            }
        }

        async Task Create()
        {
            // If camera permission is granted, the scanner page opens; otherwise a confirmation
            // popup's Settings button runs OnOpenSettings so the user can grant access.
            if (await Methods.AskForRequiredPermissionAsync())
            {
                await _navigationService.NavigateToPage<AddWorkstationScannerPage>();
            }
            else
            {
                await _popUpsManager.ShowConfirmationPopup(
                    LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                    LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                    LocalizedResources.Instance["Button.Settings"], OnOpenSettings);
            }
        }

        async Task OnQrUnlock(WorkstationCredentialParams param)
        {
            try
            {
                if (param == null || param.Credential == null || param.WorkstationModel == null)
                {
                    _log.LogWarning("QR unlock called with null parameters");
                    return;
                }

                _log.LogInformation($"QR unlock initiated for workstation: {param.WorkstationModel.DesktopName}, User: {param.Credential.UserName}");

                // Uses the same camera-permission gate as Create, but passes the selected
                // credential to the unlock scanner page wrapped in its parameter type.
                if (await Methods.AskForRequiredPermissionAsync())
                {
                    await _navigationService.NavigateToPage<WorkstationUnlockScannerPage>(new WorkstationUnlockScannerParams(param));
                }
                else
                {
                    await _popUpsManager.ShowConfirmationPopup(
                        LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                        LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                        LocalizedResources.Instance["Button.Settings"], OnOpenSettings);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while initiating QR unlock");
                _diagnosticService.TrackError(ex);
            }
        }

        async Task OnUnlock(WorkstationCredentialParams workstationCredential)
        {
            try
            {
                if (workstationCredential == null || workstationCredential.Credential == null || workstationCredential.WorkstationModel == null)
                {
                    _log.LogWarning("Unlock called with null parameters");
                    return;
                }

                var wsModel = workstationCredential.WorkstationModel;
                // Guid.Parse throws on a malformed WorkstationId, so the connect/unlock is never
                // attempted and the error is logged and tracked by the outer catch.
                var workstationId = Guid.Parse(wsModel.WorkstationId);
                var cred = workstationCredential.Credential;
                _log.LogInformation("BLE connect/unlock for workstation: {DesktopName}, User: {DisplayLogin}", wsModel.DesktopName, cred.DisplayLogin);

                // The service performs both the connection and the unlock. Verification errors are
                // logged and tracked, and ServerActionExceptions go to the SSO sync handler
                // together with this credential's SSO account id.
                var result = await _bleOperationsService.ConnectAndUnlockAsync(
                    workstationCredential,
                    OnVerificationError,
                    ex => OnVerificationServerActionExceptionAsync(ex, cred.V4SSOAccountId));

                // UI changes are posted to the main thread. Availability is re-read whether or not
                // the unlock succeeded, so the connection flags reflect whatever state the connect
                // attempt left behind.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UpdateWorkstationAvailability(workstationId);

                    if (result.Success)
                    {
                        // An empty or null ResultTitle falls back to the localized "unlocked"
                        // text; both the success and the error toast last 3000 ms.
                        var title = string.IsNullOrEmpty(result.ResultTitle)
                            ? LocalizedResources.Instance["Toast.Success.Unlocked"]
                            : result.ResultTitle;
                        _toastsManager.ShowSuccessToast(title, 3000);
                    }
                    else
                    {
                        _log.LogWarning("Unlock failed: {ResultTitle}", result.ResultTitle);
                        _toastsManager.ShowErrorToast(result.ResultTitle, "", false, 3000);
                    }
                });
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error during BLE connect/unlock");
                _diagnosticService.TrackError(ex);
            }
        }

        void OnVerificationError(Exception ex)
        {
            _log.LogError(ex, "Error during account verification");
            _diagnosticService.TrackError(ex);
        }

        async Task OnVerificationServerActionExceptionAsync(ServerActionException ex, string accountId)
        {
            var needsUpdate = await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);

            // The app returns to the root page only when the code is "mobile_not_found" and the
            // sync service reports that an update is needed; other codes are left to the sync
            // service alone.
            if (ex.ErrorCode == "mobile_not_found" && needsUpdate)
            {
                await _navigationService.NavigateToRootPage();
            }
        }

        internal async Task LoadWorkstations()
        {
            try
            {
                // A null result from the service becomes an empty list, so IsEmptyList turns true
                // instead of the assignment throwing.
                Accounts = new ObservableCollection<WorkstationAccountModel>(await _accountsService.GetAllWorkstationAccounts() ?? new List<WorkstationAccountModel>());
                foreach (var account in Accounts)
                {
                    // Accounts whose WorkstationId is not a GUID keep the connection flags they
                    // were loaded with, but they still get their busy state applied below.
                    if (Guid.TryParse(account.WorkstationId, out var guid))
                    {
                        account.IsConnected = _bluetoothService.IsConnectedToDevice(guid);
                        // The logon capability is queried only when connected; a disconnected
                        // workstation always gets CanLogon false.
                        account.CanLogon = account.IsConnected && _bluetoothService.GetCanLogon(guid);
                        ApplyDisconnectWillLock(account);
                    }
                    ApplyBusyStateToWorkstation(account.WorkstationId);
                }
                // The freshly loaded credential objects have not yet received the current
                // BLE-unlock visibility, so it is copied onto them here.
                SyncBleUnlockUiVisibilityToCredentials();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while loading workstation accounts");
            }
        }

        void OnOperationStateChanged(object sender, WorkstationOperationStateChangedEventArgs e)
        {
            // StateChanged can be raised off the UI thread, so the update to the bound models is
            // marshalled to the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ApplyBusyStateToWorkstation(e.WorkstationId);
            });
        }

        void ApplyBusyStateToWorkstation(string workstationId)
        {
            if (Accounts == null)
                return;

            // Accounts are matched by exact string equality on WorkstationId, and only the first
            // match is updated.
            var account = Accounts.FirstOrDefault(a => a.WorkstationId == workstationId);
            if (account?.AssignedCredentials == null)
                return;

            foreach (var credential in account.AssignedCredentials)
            {
                credential.IsBusy = _operationState.IsCredentialBusy(workstationId, credential.Id);
            }

            // For example, with two credentials where only one is busy, the account is marked as
            // having an operation in progress.
            account.IsAnyOperationInProgress = account.AssignedCredentials.Any(c => c.IsBusy);
        }

        async Task OnOpenSettings()
        {
            try
            {
                // Closes the camera-access popup first so it is gone when the user comes back from
                // the system settings.
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError("Error when opening sytem settings: {exceptionMessage}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }

        void OnDeviceDisconnected(object sender, Guid workstationId)
        {
            _log.LogInformation($"Device disconnected: {workstationId}");
            // The handler only logs the event; the account state is re-read from the Bluetooth
            // service on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UpdateWorkstationAvailability(workstationId);
            });
        }

        void UpdateWorkstationAvailability(Guid workstationId)
        {
            if (Accounts == null)
                return;

            // Guid.ToString() produces the lowercase hyphenated form, so an account whose stored
            // id differs in case or format is not found and is left unchanged.
            var workstationIdString = workstationId.ToString();
            var account = Accounts.FirstOrDefault(a => a.WorkstationId == workstationIdString);
            if (account != null)
            {
                var isConnected = _bluetoothService.IsConnectedToDevice(workstationId);
                account.IsConnected = isConnected;
                account.CanLogon = isConnected && _bluetoothService.GetCanLogon(workstationId);
                ApplyDisconnectWillLock(account);
            }
        }

        /// <summary>
        /// The event carries the new CanLogon value, and it is applied on the main thread through
        /// ApplyWorkstationStateFromCanLogon.
        /// </summary>
        void OnCanLogonChanged(object sender, CanLogonChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ApplyWorkstationStateFromCanLogon(e.WorkstationId, e.CanLogon);
            });
        }

        /// <summary>
        /// Status from BLE <see cref="CanLogonChangedEventArgs"/>.
        /// </summary>
        void ApplyWorkstationStateFromCanLogon(Guid workstationId, bool canLogonFromEvent)
        {
            if (Accounts == null)
                return;

            var workstationIdString = workstationId.ToString();
            var account = Accounts.FirstOrDefault(a => a.WorkstationId == workstationIdString);
            if (account == null)
                return;

            // Unlike UpdateWorkstationAvailability, CanLogon is taken from the event rather than
            // queried from the service, and it is not forced to false when the device is
            // disconnected.
            var isConnected = _bluetoothService.IsConnectedToDevice(workstationId);
            account.IsConnected = isConnected;
            account.CanLogon = canLogonFromEvent;
            ApplyDisconnectWillLock(account);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. A change in radio state goes through
        /// the property setter, which re-syncs credentials. An unchanged state syncs them
        /// explicitly, so newly loaded credentials still receive the current value.
        /// </summary>
        Task RefreshBleUnlockUiVisibilityAsync()
        {
            try
            {
                var bluetoothEnabled = _bluetoothRadioMonitor.IsBluetoothOn;
                if (IsBleUnlockButtonVisible != bluetoothEnabled)
                {
                    IsBleUnlockButtonVisible = bluetoothEnabled;
                }
                else
                {
                    SyncBleUnlockUiVisibilityToCredentials();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to refresh BLE unlock button visibility");
            }

            return Task.CompletedTask;
        }

        async Task OnDisconnect(WorkstationAccountModel account)
        {
            // A null account or a WorkstationId that is not a GUID is ignored without any message.
            if (account == null || !Guid.TryParse(account.WorkstationId, out var workstationId))
                return;

            try
            {
                _log.LogInformation("Disconnecting workstation {WorkstationId} at user request", workstationId);
                await _bluetoothService.DisconnectAsync(workstationId);
            }
            catch (Exception ex)
            {
                // A failed disconnect is treated as success when the device is already gone; only
                // if it still reports connected does the user see an error toast, and the state
                // refresh is then skipped.
                if (_bluetoothService.IsConnectedToDevice(workstationId))
                {
                    _log.LogError(ex, "Failed to disconnect workstation {WorkstationId}", workstationId);
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.ConnectFailed"], "", false, 3000);
                    return;
                }
                else
                {
                    _log.LogInformation("Workstation {WorkstationId} was already disconnected", workstationId);
                }
            }

            // Re-reads the connection state so the row reflects the disconnect without waiting for
            // the DeviceDisconnected event.
            RefreshWorkstationConnectionState(workstationId);
        }

        /// <summary>
        /// Applies the same re-read as UpdateWorkstationAvailability, for use after a
        /// user-initiated disconnect.
        /// </summary>
        void RefreshWorkstationConnectionState(Guid workstationId)
        {
            if (Accounts == null)
                return;

            var workstationIdString = workstationId.ToString();
            var account = Accounts.FirstOrDefault(a => a.WorkstationId == workstationIdString);
            if (account == null)
                return;

            var isConnected = _bluetoothService.IsConnectedToDevice(workstationId);
            account.IsConnected = isConnected;
            account.CanLogon = isConnected && _bluetoothService.GetCanLogon(workstationId);
            ApplyDisconnectWillLock(account);
        }

        void ApplyDisconnectWillLock(WorkstationAccountModel account)
        {
            if (account == null)
                return;

            // For example, a disconnected workstation, one that can still log on, or one whose
            // account has no credential list always gets DisconnectWillLock false.
            if (!account.IsConnected || account.CanLogon || account.AssignedCredentials == null)
            {
                account.DisconnectWillLock = false;
                return;
            }

            // Set when the workstation is connected, cannot log on, and at least one credential
            // has the BLE unlock marker for this workstation. A connected, non-logon workstation
            // with one marked credential yields true.
            account.DisconnectWillLock = account.AssignedCredentials
                .Any(c => BleWorkstationUnlockMarker.IsSet(c.Id, account.WorkstationId));
        }

        void SyncBleUnlockUiVisibilityToCredentials()
        {
            if (Accounts == null)
                return;

            foreach (var account in Accounts)
            {
                // Accounts without a credential list are skipped rather than treated as errors.
                if (account.AssignedCredentials == null)
                    continue;

                foreach (var cred in account.AssignedCredentials)
                {
                    // Reads the backing field rather than the property, so the setter's change
                    // check and re-sync are not re-entered.
                    cred.IsBleUnlockUiVisible = _isBleUnlockButtonVisible;
                }
            }
        }

        void OnBluetoothRadioStateChanged(object sender, BluetoothRadioStateChangedEventArgs e)
        {
            // Radio events can arrive off the UI thread; the refresh touches bound properties, so
            // it runs on the main thread.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await RefreshBleUnlockUiVisibilityAsync();
            });
        }

        void SubscribeBleEvents()
        {
            // Only the first caller while unsubscribed attaches the handlers, so returning to the
            // page does not add them a second time.
            if (TryMarkSubscribed())
            {
                _bluetoothService.DeviceDisconnected += OnDeviceDisconnected;
                _bluetoothService.CanLogonChanged += OnCanLogonChanged;
                _operationState.StateChanged += OnOperationStateChanged;
                _bluetoothRadioMonitor.StateChanged += OnBluetoothRadioStateChanged;
                AppStateContainer.IsOnSleepChanged += OnAppStateChanged;
                _log.LogInformation("Subscribed to BLE list events for WorkstationAccountsViewModel");
            }
            else
            {
                _log.LogInformation("Already subscribed to events for WorkstationAccountsViewModel, skipping subscription");
            }
            // The visibility refresh runs even when already subscribed, so the newly loaded
            // credentials pick up the current radio state.
            _ = RefreshBleUnlockUiVisibilityAsync();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Loading before subscribing means the refresh started by SubscribeBleEvents applies
            // to the new credential objects; events that arrive earlier are dropped by the
            // handlers' null checks.
            await LoadWorkstations();
            SubscribeBleEvents();
        }

        void OnAppStateChanged(object sender, bool isOnSleep)
        {
            // Only resume triggers a refresh, because the radio may have been toggled while the
            // app was asleep; going to sleep does nothing.
            if (!isOnSleep)
            {
                _log.LogInformation("App resumed on WorkstationAccounts tab — refreshing BLE unlock visibility");
                _ = RefreshBleUnlockUiVisibilityAsync();
            }
        }

        public override Task OnClosing()
        {
            // Detaches only when currently marked as subscribed, so a second OnClosing, or one
            // without a prior subscribe, only logs.
            if (TryMarkUnsubscribed())
            {
                _bluetoothService.DeviceDisconnected -= OnDeviceDisconnected;
                _bluetoothService.CanLogonChanged -= OnCanLogonChanged;
                _operationState.StateChanged -= OnOperationStateChanged;
                _bluetoothRadioMonitor.StateChanged -= OnBluetoothRadioStateChanged;
                AppStateContainer.IsOnSleepChanged -= OnAppStateChanged;
                _log.LogInformation("Unsubscribed from events on navigating away from WorkstationAccountsViewModel");
            }
            else
            {
                _log.LogInformation("Already unsubscribed from events on navigating away from WorkstationAccountsViewModel, skipping unsubscription");
            }

            return Task.CompletedTask;
        }

        bool TryMarkSubscribed()
        {
            // Succeeds only if the flag was 0, setting it to 1 in the same atomic step.
            return Interlocked.CompareExchange(ref _isSubscribedToEvents, 1, 0) == 0;
        }

        bool TryMarkUnsubscribed()
        {
            // Succeeds only if the flag was 1, resetting it to 0 so a later navigation can
            // subscribe again.
            return Interlocked.CompareExchange(ref _isSubscribedToEvents, 0, 1) == 1;
        }
    }
}
