using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Procedures;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Details of one VSC credential on a workstation (the navigation parameter is a
    /// WorkstationCredentialParams): its SSO accounts, the offline password popup, locking the
    /// linked workstation, and deleting the credential through DeleteVscCredentialsProcessor.
    /// </summary>
    public class VscCredentialsInfoViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IToastsManager _toastsManager;
        private readonly IGenericOperationsFactory _genericOperationsFactory;
        private readonly IWorkstationBleOperationsService _bleOperationsService;
        private readonly ISSOAccountsService _ssoAccountsService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<VscCredentialsInfoViewModel> _log;

        private VscWsCredentialsModel _credentials;
        private WorkstationAccountModel _workstation;
        private SSOAccountModel _v3SSOAccountModel;
        private SSOAccountModel _v4SSOAccountModel;
        private bool _canLock;
        private bool _showBleLockButton;

        public string DesktopName => _workstation?.DesktopName;
        public string UserName => _credentials?.UserName;
        public string Domain => _credentials?.Domain;
        public DateTime EnrollDate => _credentials?.CreatedDateTime ?? default;
        public DateTime LastLogonTime => _credentials?.LastLogonTime ?? default;
        public bool HasOfflinePassword => _credentials?.HasOfflinePassword ?? false;
        public uint LeftAttempts => _credentials?.NumberOfLeftOfflinePasswords ?? 0;

        public SSOAccountModel V3SSOAccountModel
        {
            get => _v3SSOAccountModel;
            set
            {
                SetProperty(ref _v3SSOAccountModel, value);
                RaisePropertyChanged(nameof(HasV3SSOAccount));
            }
        }

        public SSOAccountModel V4SSOAccountModel
        {
            get => _v4SSOAccountModel;
            set
            {
                SetProperty(ref _v4SSOAccountModel, value);
                RaisePropertyChanged(nameof(HasV4SSOAccount));
            }
        }

        public bool HasV3SSOAccount => V3SSOAccountModel != null;
        public bool HasV4SSOAccount => V4SSOAccountModel != null;

        /// <summary>A legacy server credential: the workstation is locked through that server.</summary>
        public bool CanLock
        {
            get => _canLock;
            set => SetProperty(ref _canLock, value);
        }

        public bool ShowBleLockButton
        {
            get => _showBleLockButton;
            set => SetProperty(ref _showBleLockButton, value);
        }

        public ICommand OpenSSOAccountCommand { get; }
        public ICommand ShowOfflinePasswordCommand { get; }
        public ICommand LockCommand { get; }
        public ICommand BleLockCommand { get; }
        public ICommand DeleteCommand { get; }

        public VscCredentialsInfoViewModel(INavigationService navigationService,
            IPopUpsManager popUpsManager,
            IToastsManager toastsManager,
            IGenericOperationsFactory genericOperationsFactory,
            IWorkstationBleOperationsService bleOperationsService,
            ISSOAccountsService ssoAccountsService,
            IHesConnectionsManager hesConnectionsManager,
            IValvavanSSOAccountService valvavanSSOAccountService,
            IDiagnosticService diagnosticService,
            ILogger<VscCredentialsInfoViewModel> log)
        {
            _navigationService = navigationService;
            _popUpsManager = popUpsManager;
            _toastsManager = toastsManager;
            _genericOperationsFactory = genericOperationsFactory;
            _bleOperationsService = bleOperationsService;
            _ssoAccountsService = ssoAccountsService;
            _hesConnectionsManager = hesConnectionsManager;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _diagnosticService = diagnosticService;
            _log = log;

            OpenSSOAccountCommand = new Command<SSOAccountModel>(async account =>
            {
                if (account != null)
                    await _navigationService.NavigateToPage<SSOAccountInfoPage>(account);
            });
            ShowOfflinePasswordCommand = new Command(async () => await OnShowOfflinePassword());
            LockCommand = new Command(async () => await OnServerLock());
            BleLockCommand = new Command(async () => await OnLock());
            DeleteCommand = new Command(async () => await OnDelete());
        }

        async Task OnShowOfflinePassword()
        {
            try
            {
                await _popUpsManager.ShowOfflinePasswordPopup(_credentials);
                // Each opening uses up one password.
                RaisePropertyChanged(nameof(LeftAttempts));
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while showing the offline password");
            }
        }

        async Task OnLock()
        {
            if (_workstation == null || !Guid.TryParse(_workstation.WorkstationId, out var workstationId))
                return;

            try
            {
                var result = await _bleOperationsService.LockWorkstationAsync(workstationId);
                if (result.Success)
                    _toastsManager.ShowSuccessToast(LocalizedResources.Instance["Toast.Success.Locked"]);
                else
                    _toastsManager.ShowErrorToast(result.ResultTitle, result.ResultDescription ?? "", false, result.ResultDisplayTimeout);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while locking the workstation");
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.PcLock.Failed"]);
            }
        }

        /// <summary>Locks through the legacy server the credential was enrolled with (LockWorkstationProc shows its own result).</summary>
        async Task OnServerLock()
        {
            try
            {
                var ssoAccount = string.IsNullOrEmpty(_credentials.V3SSOAccountId)
                    ? (await _valvavanSSOAccountService.GetAllIncludingMigrated()).FirstOrDefault(a => a.ServerUrl == _credentials.ServerUrl)
                    : await _valvavanSSOAccountService.GetByIdOrNull(_credentials.V3SSOAccountId);
                if (ssoAccount == null)
                {
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.Authorization"]);
                    return;
                }
                var serverMessenger = await _hesConnectionsManager.GetServerMessenger(ssoAccount);
                await new LockWorkstationProc(_workstation.WorkstationId, serverMessenger, _toastsManager, _popUpsManager, _diagnosticService, _log).Run(ssoAccount.SwVaultId);
                await _hesConnectionsManager.RemoveConnection(ssoAccount.ServerUrl, ssoAccount.Id);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while locking the workstation through the server");
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.PcLock.Failed"]);
            }
        }

        async Task OnDelete()
        {
            try
            {
                var model = _genericOperationsFactory.CreateDeletingVscCredentialsModel(_credentials, _workstation?.WorkstationId);
                await _navigationService.NavigateToPage<GenericOperationPage>(model);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while opening the credential deletion");
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is not WorkstationCredentialParams param || param.Credential is not VscWsCredentialsModel credentials)
                return;

            _credentials = credentials;
            _workstation = param.WorkstationModel;
            RaisePropertyChanged(string.Empty);

            CanLock = !credentials.IsCloudServer && _workstation != null;
            ShowBleLockButton = Guid.TryParse(_workstation?.WorkstationId, out var workstationId) && _bleOperationsService.IsConnected(workstationId);

            try
            {
                var accounts = await _ssoAccountsService.GetAllAccountsAsync();
                V3SSOAccountModel = string.IsNullOrEmpty(credentials.V3SSOAccountId) ? null : accounts.FirstOrDefault(a => a.Id == credentials.V3SSOAccountId);
                V4SSOAccountModel = string.IsNullOrEmpty(credentials.V4SSOAccountId) ? null : accounts.FirstOrDefault(a => a.Id == credentials.V4SSOAccountId);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while loading the SSO accounts of the credential");
            }
        }
    }
}
