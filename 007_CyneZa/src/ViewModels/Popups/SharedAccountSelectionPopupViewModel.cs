using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules;
using CyneZa.Pages;
using CyneZa.ViewModels;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.Popups.SharedAccountSelectionPopup;

/// <summary>
/// Lists a workstation's shared accounts (PopUpsManager calls Initialize before showing it);
/// choosing one closes the popup and opens the unlock operation for it.
/// </summary>
public class SharedAccountSelectionPopupViewModel : ViewModelBase
{
    private readonly IGenericOperationsFactory _genericOperationsFactory;
    private readonly INavigationService _navigationService;
    private readonly ILogger<SharedAccountSelectionPopupViewModel> _log;

    private SharedAccountSelectionParams _parameters;
    private bool _isScannedFromCamera;

    public ObservableCollection<WsBaseCredentialsModel> SharedAccounts { get; } = new();

    public ICommand ItemSelectedCommand { get; }

    public SharedAccountSelectionPopupViewModel(IGenericOperationsFactory genericOperationsFactory,
        INavigationService navigationService,
        ILogger<SharedAccountSelectionPopupViewModel> log)
    {
        _genericOperationsFactory = genericOperationsFactory;
        _navigationService = navigationService;
        _log = log;

        ItemSelectedCommand = new Command<WsBaseCredentialsModel>(async account => await OnItemSelected(account));
    }

    public void Initialize(SharedAccountSelectionParams parameters, bool isScannedFromCamera)
    {
        _parameters = parameters;
        _isScannedFromCamera = isScannedFromCamera;

        SharedAccounts.Clear();
        foreach (var account in parameters?.SharedCredentials ?? new List<WsBaseCredentialsModel>())
            SharedAccounts.Add(account);
    }

    async Task OnItemSelected(WsBaseCredentialsModel account)
    {
        if (account == null || _parameters == null)
            return;

        try
        {
            await PopUpsManager.CloseAll();

            var pcUnlockParams = new PCUnlockParams(_parameters.WorkstationId, _parameters.WorkstationName, account,
                _parameters.IsBle, _parameters.ServerConnectionId, _parameters.RoutingId);

            // The same V3-to-V4 migration rule as FlowsDirector.CreatePcUnlockOrMigrationModel.
            bool needsMigration = pcUnlockParams.IsNewServerConnectionFlow &&
                                  !pcUnlockParams.IsOnlyBleUnlock &&
                                  !string.IsNullOrEmpty(account.V3SSOAccountId) &&
                                  string.IsNullOrEmpty(account.V4SSOAccountId);
            GenericOperationModel model = needsMigration
                ? _genericOperationsFactory.CreateSSOV3ToV4MigrationForPcUnlockModel(pcUnlockParams)
                : _genericOperationsFactory.CreatePCUnlockModel(pcUnlockParams);

            _log.LogInformation("Shared account selected for workstation {Workstation}", _parameters.WorkstationName);
            if (_isScannedFromCamera)
                await _navigationService.SetRootPage<GenericOperationPage>(model);
            else
                await _navigationService.NavigateToPage<GenericOperationPage>(model);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error while selecting a shared account");
        }
    }
}
