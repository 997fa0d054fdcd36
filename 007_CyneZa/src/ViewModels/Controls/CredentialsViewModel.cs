/*
 * Backs the list of workstation credentials. On navigation it loads all credentials newest first
 * and flags an empty list. A tapped entry opens its details page, and the create command starts
 * adding a workstation through the scanner page. When the permission check for adding fails, it
 * shows a popup whose button closes all popups and opens the app's system settings.
 */
using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;


namespace CyneZa.ViewModels.Controls;

public class CredentialsViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IPopUpsManager _popUpsManager;
    private readonly IWorkstationAccountsService _accountsService;
    private readonly IDiagnosticService _diagnosticService;
    private readonly IVscWsCredentialsService _vscWsCredentialsService;
    private readonly ILogger<CredentialsViewModel> _log;

    private bool _isEmptyList;

    private ObservableCollection<WsBaseCredentialsModel> _accounts;

    public ObservableCollection<WsBaseCredentialsModel> Accounts
    {
        get => _accounts;
        set 
        { 
            // IsEmptyList is derived here, so only replacing the whole collection keeps it
            // current; adding to or removing from the existing collection does not update it.
            SetProperty(ref _accounts, value);
            IsEmptyList = value.Count == 0;
        }
    }

    public bool IsEmptyList
    {
        get => _isEmptyList;
        set => SetProperty(ref _isEmptyList, value);
    }

    public ICommand ItemSelectedCommand { get; }
    public ICommand CreateCommand { get; }

    public CredentialsViewModel(INavigationService navigationService, IPopUpsManager popUpsManager, IWorkstationAccountsService accountsService, IDiagnosticService diagnosticService,
                                IVscWsCredentialsService vscWsCredentialsService, ILogger<CredentialsViewModel> log)
    {
        _navigationService = navigationService;
        _popUpsManager = popUpsManager;
        _accountsService = accountsService;
        _diagnosticService = diagnosticService;
        _vscWsCredentialsService = vscWsCredentialsService;
        _log = log;

        CreateCommand = new Command(async () => await Create());
        // Selection runs on a thread-pool task, and the command does not wait for it.
        ItemSelectedCommand = new Command((account) => Task.Run(() => OnItemSelected((WsBaseCredentialsModel)account)));
    }

    private async Task OnItemSelected(WsBaseCredentialsModel account)
    {
        try
        {
            // VSC credentials need two lookups, first the workstation id they are assigned to and
            // then that workstation, and the info page gets both. Password-based credentials open
            // the edit page directly, and any other type does nothing.
            if (account is VscWsCredentialsModel credentialsModel)
            {
                var workstationId = await _vscWsCredentialsService.GetAssignedToWorkstationId(credentialsModel.Id);
                var workstationAccount = await _accountsService.GetWorkstationByIdAsync(workstationId);
                await _navigationService.NavigateToPage<VscCredentialsInfoPage>(new WorkstationCredentialParams(credentialsModel, workstationAccount), true);
            }
            else if (account is PasswordBasedWsCredentialsModel passwordBasedcredentialsModel)
            {
                await _navigationService.NavigateToPage<EditWorkstationAccountPage>(passwordBasedcredentialsModel, true);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error while opening workstation account details page");
        }
    }

    private async Task Create()
    {
        // The permission check decides between the scanner page and a popup about camera access.
        if (await Methods.AskForRequiredPermissionAsync())
        {
            await _navigationService.NavigateToPage<AddWorkstationScannerPage>();
        }
        else
        {
            await _popUpsManager.ShowConfirmationPopup(LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                    LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"], LocalizedResources.Instance["Button.Settings"], OnOpenSettings);
        }
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        await LoadWorkstations();
    }

    internal async Task LoadWorkstations()
    {
        try
        {
            // A null result is treated as an empty list, so the page shows its empty state instead
            // of failing.
            var credentialModels = await _accountsService.GetAllCredentials() ?? [];
            // Sorted by creation time, newest first.
            credentialModels = [.. credentialModels.OrderByDescending(a => a.CreatedDateTime)];
            
            Accounts = new ObservableCollection<WsBaseCredentialsModel>(credentialModels);
        }
        catch (Exception ex)
        {
            // On failure only the message is logged, and the previous Accounts stay in place.
            _log.LogError(ex.Message);
        }
    }

    async Task OnOpenSettings()
    {
        try
        {
            await _popUpsManager.CloseAllPopups();
            AppInfo.Current.ShowSettingsUI();
        }
        catch (Exception ex)
        {
            // Failures are both logged and sent to diagnostics as a tracked error.
            _log.LogError("Error when opening sytem settings: {exceptionMessage}", ex.Message);
            _diagnosticService.TrackError(ex);
        }
    }
}
