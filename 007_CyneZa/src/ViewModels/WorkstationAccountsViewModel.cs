/*
 * Backs a list screen of computer accounts. It loads the accounts from the accounts service, adds
 * each one's live Bluetooth connection, logon ability and busy state, and routes user commands to
 * navigation, permission prompts, the Bluetooth unlock operation or a disconnect. OnNavigatingTo
 * loads the list first and only then subscribes to five event sources: disconnects, logon-ability
 * changes, operation state, the radio and app sleep. OnClosing removes the same handlers, and an
 * interlocked flag keeps the subscribe and unsubscribe calls paired. Event handlers move their
 * work onto the main thread before they touch the bound account models. The Bluetooth radio state
 * drives one visibility flag, which is copied down to every credential.
 */
namespace CyneZa.ViewModels
{
    using System;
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
    using CyneZa.Modules.Ble.Services;
    using CyneZa.Modules.SSO.Services;
    using CyneZa.Models;
    using CyneZa.Models.Workstations;
    using CyneZa.Pages;
    using CyneZa.Pages.ScannerPages;
    using CyneZa.Utils;
    using Microsoft.Extensions.Logging;
    using Microsoft.Maui.ApplicationModel;
    using Microsoft.Maui.Controls;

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

        /// <summary>
        /// Assigning a new collection recomputes IsEmptyList from its count. For example, assigning
        /// an empty list sets it to true. Within this class, only this setter updates IsEmptyList.
        /// </summary>
        ObservableCollection<WorkstationAccountModel> _accounts;
        public ObservableCollection<WorkstationAccountModel> Accounts
        {
            get { return _accounts; }
            set { SetProperty(ref _accounts, value); IsEmptyList = value.Count == 0; }
        }

        bool _isEmptyList;
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }

        /// <summary>
        /// Kept as an int, 0 for unsubscribed and 1 for subscribed, so that
        /// Interlocked.CompareExchange can flip it atomically in TryMarkSubscribed and
        /// TryMarkUnsubscribed.
        /// </summary>
        int _isSubscribedToEvents;

        bool _isBleUnlockButtonVisible;
        public bool IsBleUnlockButtonVisible
        {
            get { return _isBleUnlockButtonVisible; }
            private set
            {
                // SetProperty returns false when the value is unchanged, so no sync happens here.
                // That is why RefreshBleUnlockUiVisibilityAsync calls the sync itself in that
                // case.
                if (!SetProperty(ref _isBleUnlockButtonVisible, value))
                {
                    return;
                }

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

            // Command takes a plain delegate, so these async lambdas run fire-and-forget. The
            // try/catch blocks inside the handlers are where their errors get logged.
            CreateCommand = new Command(async () => await Create());
            ItemSelectedCommand = new Command<WorkstationCredentialParams>(async (param) => await OnItemSelected(param));
            QrUnlockCommand = new Command<WorkstationCredentialParams>(async (param) => await OnQrUnlock(param));
            UnlockCommand = new Command<WorkstationCredentialParams>(async (param) => await OnUnlock(param));
            DisconnectCommand = new Command<WorkstationAccountModel>(async (account) => await OnDisconnect(account));
        }

        /// <summary>
        /// Chooses the details page by the runtime type of the credential, passing the same params
        /// object to the page. VSC credentials open the info page and password-based ones open the
        /// edit page. Any other credential type falls through with no navigation and no log entry.
        /// </summary>
        async Task OnItemSelected(WorkstationCredentialParams param)
        {
            try
            {
                if (param == null || param.Credential == null || param.WorkstationModel == null)
                {
                    _log.LogWarning("Item selected with null parameters");
                    return;
                }

                _log.LogInformation("Opening details for workstation: " + param.WorkstationModel.DesktopName + ", User: " + param.Credential.DisplayLogin);

                // Navigate based on type
                if (param.Credential is VscWsCredentialsModel)
                {
                    await _navigationService.NavigateToPage<VscCredentialsInfoPage>(param);
                }
                else if (param.Credential is PasswordBasedWsCredentialsModel)
                {
                    await _navigationService.NavigateToPage<EditWorkstationAccountPage>(param);
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while opening workstation account details page");
            }
        }

        /// <summary>
        /// Opens the add scanner only after the permission check passes; the popup text keys refer
        /// to camera access. On refusal it shows a popup whose settings button runs OnOpenSettings,
        /// and the user stays on this screen.
        /// </summary>
        async Task Create()
        {
            try
            {
                if (await Methods.AskForRequiredPermissionAsync())
                {
                    await _navigationService.NavigateToPage<AddWorkstationScannerPage>();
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
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while opening add workstation scanner");
                _diagnosticService.TrackError(ex);
            }
        }

        /// <summary>
        /// Uses the same permission gate as Create. It wraps the selected credential and
        /// workstation in WorkstationUnlockScannerParams for the unlock scanner, and failures are
        /// logged and sent to diagnostics.
        /// </summary>
        async Task OnQrUnlock(WorkstationCredentialParams param)
        {
            try
            {
                if (param == null || param.Credential == null || param.WorkstationModel == null)
                {
                    _log.LogWarning("QR unlock called with null parameters");
                    return;
                }

                _log.LogInformation("QR unlock initiated for workstation: " + param.WorkstationModel.DesktopName + ", User: " + param.Credential.UserName);

                if (await Methods.AskForRequiredPermissionAsync())
                {
                    await _navigationService.NavigateToPage<WorkstationUnlockScannerPage>(new WorkstationUnlockScannerParams (param));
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
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while initiating QR unlock");
                _diagnosticService.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs the Bluetooth connect-and-unlock through the operations service and passes two
        /// callbacks: one for verification errors, and one for server action exceptions tied to the
        /// credential's SSO account id. After the await, the result is applied on the main thread,
        /// and the toast shows for 3000 ms.
        /// </summary>
        async Task OnUnlock(WorkstationCredentialParams workstationCredential)
        {
            try
            {
                if (workstationCredential == null || workstationCredential.Credential == null || workstationCredential.WorkstationModel == null)
                {
                    _log.LogWarning("Unlock called with null parameters");
                    return;
                }

                var workstationModel = workstationCredential.WorkstationModel;
                // Guid.Parse throws on a malformed id, which lands in the catch below, so no
                // unlock is attempted for such an account.
                var workstationId = Guid.Parse(workstationModel.WorkstationId);
                var cred = workstationCredential.Credential;

                _log.LogInformation(
                    "BLE connect/unlock for workstation: {DesktopName}, User: {DisplayLogin}",
                    workstationModel.DesktopName,
                    cred.DisplayLogin);

                var result = await _bleOperationsService.ConnectAndUnlockAsync(
                    workstationCredential,
                    OnVerificationError,
                    ex => OnVerificationServerActionExceptionAsync(ex, cred.V4SSOAccountId));

                // The connection state is reread whatever the outcome, since the call may have
                // changed the connection either way.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UpdateWorkstationAvailability(workstationId);

                    if (result.Success)
                    {
                        // On success, an empty or null ResultTitle falls back to the generic
                        // unlocked text. For example, a ResultTitle of "" shows
                        // Toast.Success.Unlocked.
                        string toastMessage = string.IsNullOrEmpty(result.ResultTitle)
                            ? LocalizedResources.Instance["Toast.Success.Unlocked"]
                            : result.ResultTitle;

                        _toastsManager.ShowSuccessToast(toastMessage, 3000);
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

        /// <summary>
        /// Only logs and tracks the error and touches no view state.
        /// </summary>
        void OnVerificationError(Exception ex)
        {
            _log.LogError(ex, "Error during account verification");
            _diagnosticService.TrackError(ex);
        }

        /// <summary>
        /// Lets the SSO synchronization service handle the error first. The app returns to the root
        /// page only when the service reports it handled and the code is mobile_not_found. Any
        /// other code, or an unhandled mobile_not_found, leaves navigation as it is.
        /// </summary>
        async Task OnVerificationServerActionExceptionAsync(ServerActionException ex, string accountId)
        {
            var handled = await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);
            if (ex.ErrorCode == "mobile_not_found" && handled)
            {
                await _navigationService.NavigateToRootPage();
            }
        }

        /// <summary>
        /// Rebuilds Accounts from the service, then adds live state: connection and logon ability
        /// from the Bluetooth service, the disconnect-will-lock flag and per-credential busy state.
        /// A null result becomes an empty list, so IsEmptyList turns true. At the end it pushes the
        /// current visibility flag to the credentials in the new collection, which have not
        /// received it yet.
        /// </summary>
        internal async Task LoadWorkstations()
        {
            try
            {
                var accounts = await _accountsService.GetAllWorkstationAccounts();

                Accounts = new ObservableCollection<WorkstationAccountModel>(accounts ?? new System.Collections.Generic.List<WorkstationAccountModel>());

                foreach (var account in Accounts)
                {
                    // Accounts whose id is not a GUID skip the Bluetooth state and keep the
                    // IsConnected and CanLogon values the service returned, but they still get
                    // busy state below.
                    if (Guid.TryParse(account.WorkstationId, out Guid workstationId))
                    {
                        account.IsConnected = _bluetoothService.IsConnectedToDevice(workstationId);
                        // CanLogon is queried only while connected, so a disconnected workstation
                        // is always shown as unable to log on.
                        account.CanLogon = account.IsConnected ? _bluetoothService.GetCanLogon(workstationId) : false;
                        ApplyDisconnectWillLock(account);
                    }

                    ApplyBusyStateToWorkstation(account.WorkstationId);
                }

                SyncBleUnlockUiVisibilityToCredentials();
            }
            catch (Exception ex)
            {
                // If the service call fails, Accounts keeps its previous value or stays null. The
                // helpers below all return early while it is null.
                _log.LogError(ex, "Error while loading workstation accounts");
            }
        }

        /// <summary>
        /// Only the workstation named in the event is recomputed, and that happens on the main
        /// thread.
        /// </summary>
        void OnOperationStateChanged(object sender, WorkstationOperationStateChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() => ApplyBusyStateToWorkstation(e.WorkstationId));
        }

        /// <summary>
        /// Sets each credential's IsBusy from the operation-state service and marks the workstation
        /// busy if any credential is busy. For example, two credentials with one busy give
        /// IsAnyOperationInProgress true. An unknown id or a missing credential list changes
        /// nothing, while an empty list gives false.
        /// </summary>
        void ApplyBusyStateToWorkstation(string workstationId)
        {
            if (Accounts == null)
            {
                return;
            }

            var workstation = Accounts.FirstOrDefault(a => a.WorkstationId == workstationId);
            if (workstation?.AssignedCredentials == null)
            {
                return;
            }

            foreach (var cred in workstation.AssignedCredentials)
            {
                cred.IsBusy = _operationState.IsCredentialBusy(workstationId, cred.Id);
            }

            workstation.IsAnyOperationInProgress = workstation.AssignedCredentials.Any(c => c.IsBusy);
        }

        /// <summary>
        /// Closes all popups before switching to the system settings, so the permission popup that
        /// started this is gone when the user returns.
        /// </summary>
        async Task OnOpenSettings()
        {
            try
            {
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError("Error when opening sytem settings: {exceptionMessage}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }

        /// <summary>
        /// Rereads the connection state from the service instead of simply marking the account
        /// disconnected.
        /// </summary>
        void OnDeviceDisconnected(object sender, Guid workstationId)
        {
            _log.LogInformation($"Device disconnected: {workstationId}");

            MainThread.BeginInvokeOnMainThread(() =>
            {
                UpdateWorkstationAvailability(workstationId);
            });
        }

        /// <summary>
        /// Refreshes connection and logon state for one account from the Bluetooth service. An id
        /// that is not in the list is ignored.
        /// </summary>
        void UpdateWorkstationAvailability(Guid workstationId)
        {
            if (Accounts == null)
                return;

            var workstationIdString = workstationId.ToString();
            // Guid.ToString() gives the lowercase hyphenated form, and the comparison is ordinal
            // string equality. An account matches only when its stored id is in that exact form,
            // and the same holds in the other Guid-based lookups below.
            var account = Accounts.FirstOrDefault(a => a.WorkstationId == workstationIdString);

            if (account != null)
            {
                var isConnected = _bluetoothService.IsConnectedToDevice(workstationId);
                account.IsConnected = isConnected;
                account.CanLogon = isConnected ? _bluetoothService.GetCanLogon(workstationId) : false;
                ApplyDisconnectWillLock(account);
            }
        }

        void OnCanLogonChanged(object sender, CanLogonChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ApplyWorkstationStateFromCanLogon(e.WorkstationId, e.CanLogon);
            });
        }

        /// <summary>
        /// Unlike the other refreshes, this takes CanLogon from the event instead of querying the
        /// service, and does not clear it when disconnected, while IsConnected is still read live.
        /// For example, an event with CanLogon true for a disconnected device gives IsConnected
        /// false and CanLogon true, and ApplyDisconnectWillLock then yields false.
        /// </summary>
        void ApplyWorkstationStateFromCanLogon(Guid workstationId, bool canLogonFromEvent)
        {
            if (Accounts == null)
                return;

            var workstationIdString = workstationId.ToString();
            var account = Accounts.FirstOrDefault(a => a.WorkstationId == workstationIdString);
            if (account == null)
                return;

            var isConnected = _bluetoothService.IsConnectedToDevice(workstationId);
            account.IsConnected = isConnected;
            account.CanLogon = canLogonFromEvent;
            ApplyDisconnectWillLock(account);
        }

        /// <summary>
        /// Reads the radio state synchronously and returns a completed task. If the state changed,
        /// it goes through the property setter, which syncs the credentials; otherwise it syncs
        /// directly. Either way, every credential ends up with the current value.
        /// </summary>
        Task RefreshBleUnlockUiVisibilityAsync()
        {
            try
            {
                var visible = _bluetoothRadioMonitor.IsBluetoothOn;
                if (IsBleUnlockButtonVisible != visible)
                {
                    IsBleUnlockButtonVisible = visible;
                }
                else
                {
                    // Visibility unchanged; still push it down in case a new credential arrived since the last refresh.
                    SyncBleUnlockUiVisibilityToCredentials();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to refresh BLE unlock button visibility");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A null account or a non-GUID id is ignored silently. A failed DisconnectAsync is judged
        /// by the live connection state afterwards: if the device is still connected, the failure
        /// is real, so an error toast is shown and the account state is not refreshed.
        /// </summary>
        async Task OnDisconnect(WorkstationAccountModel account)
        {
            if (account == null || !Guid.TryParse(account.WorkstationId, out var workstationId))
            {
                return;
            }

            try
            {
                _log.LogInformation("Disconnecting workstation {WorkstationId} at user request", workstationId);
                await _bluetoothService.DisconnectAsync(workstationId);
            }
            catch (Exception ex)
            {
                if (_bluetoothService.IsConnectedToDevice(workstationId))
                {
                    _log.LogError(ex, "Failed to disconnect workstation {WorkstationId}", workstationId);
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.ConnectFailed"], "", false, 3000);
                    return;
                }
                else
                {
                    // Treat a late error when the device is actually already disconnected as success.
                    _log.LogInformation("Workstation {WorkstationId} was already disconnected", workstationId);
                }
            }

            // Reached after a clean disconnect or a tolerated late error, so the row reflects the
            // service's current state.
            RefreshWorkstationConnectionState(workstationId);
        }

        /// <summary>
        /// Does the same refresh as UpdateWorkstationAvailability, but uses &amp;&amp; so that
        /// GetCanLogon runs only while connected.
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

        /// <summary>
        /// Sets DisconnectWillLock only when all of these hold: the workstation is connected, it
        /// cannot log on, and at least one credential has the unlock marker set for this
        /// workstation id. Every other case clears it. For example, connected with CanLogon false
        /// and one of two credentials marked gives true; the same with CanLogon true gives false.
        /// </summary>
        void ApplyDisconnectWillLock(WorkstationAccountModel account)
        {
            if (account == null)
            {
                return;
            }

            if (!account.IsConnected || account.CanLogon || account.AssignedCredentials == null)
            {
                account.DisconnectWillLock = false;
                return;
            }

            account.DisconnectWillLock = account.AssignedCredentials.Any(c =>
                BleWorkstationUnlockMarker.IsSet(c.Id, account.WorkstationId));
        }

        /// <summary>
        /// Copies the backing field, not the property, to every credential of every account.
        /// Accounts without a credential list are skipped.
        /// </summary>
        void SyncBleUnlockUiVisibilityToCredentials()
        {
            if (Accounts == null)
            {
                return;
            }

            foreach (var account in Accounts)
            {
                if (account.AssignedCredentials == null)
                {
                    continue;
                }

                foreach (var credential in account.AssignedCredentials)
                {
                    credential.IsBleUnlockUiVisible = _isBleUnlockButtonVisible;
                }
            }
        }

        /// <summary>
        /// The refresh is queued on the main thread because it can set bound properties.
        /// </summary>
        void OnBluetoothRadioStateChanged(object sender, BluetoothRadioStateChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () => await RefreshBleUnlockUiVisibilityAsync());
        }

        /// <summary>
        /// Subscribes at most once per subscribe/unsubscribe cycle, then always refreshes
        /// visibility. A repeat navigation therefore still picks up the current radio state even
        /// when subscribing is skipped. The discarded task is already complete, and the refresh
        /// catches its own errors.
        /// </summary>
        void SubscribeBleEvents()
        {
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

            _ = RefreshBleUnlockUiVisibilityAsync();
        }

        /// <summary>
        /// Loads before subscribing, so on a first visit the handlers start working against the
        /// freshly loaded list. The load itself reads the current connection state for every
        /// account.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            await LoadWorkstations();
            SubscribeBleEvents();
        }

        /// <summary>
        /// Going to sleep does nothing; on resume the radio state is read again and pushed to the
        /// credentials.
        /// </summary>
        void OnAppStateChanged(object sender, bool isOnSleep)
        {
            if (!isOnSleep)
            {
                _log.LogInformation("App resumed on WorkstationAccounts tab — refreshing BLE unlock visibility");
                _ = RefreshBleUnlockUiVisibilityAsync();
            }
        }

        /// <summary>
        /// Detaches the same five handlers that SubscribeBleEvents attaches. The flag makes a
        /// second call, or a call with no prior subscribe, a logged no-op. The account models are
        /// left as they are.
        /// </summary>
        public override Task OnClosing()
        {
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

        /// <summary>
        /// Returns true only for the caller that moves the flag from 0 to 1. Repeated or concurrent
        /// calls see 1 and get false.
        /// </summary>
        bool TryMarkSubscribed()
        {
            return Interlocked.CompareExchange(ref _isSubscribedToEvents, 1, 0) == 0;
        }

        /// <summary>
        /// Mirrors TryMarkSubscribed: only the call that moves the flag from 1 to 0 returns true.
        /// </summary>
        bool TryMarkUnsubscribed()
        {
            return Interlocked.CompareExchange(ref _isSubscribedToEvents, 0, 1) == 1;
        }
    }
}
