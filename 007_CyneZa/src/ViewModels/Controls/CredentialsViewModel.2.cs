/*
 * Backs the workstation credentials list. On navigation it loads every credential, newest first,
 * into Accounts, and assigning Accounts also updates IsEmptyList. Selecting an item opens a
 * details page chosen by the item's concrete type, and for VSC credentials the assigned
 * workstation is looked up first. Creating an entry first checks the required permissions and then
 * either opens the scanner page or shows a popup that offers to open system settings. Failures
 * while loading, selecting or opening settings are logged instead of thrown.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.ComponentModel;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Resources;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;



namespace CyneZa.ViewModels.Controls;

public class CredentialsViewModel : ViewModelBase
{
    readonly INavigationService _navigationService;
    readonly IPopUpsManager _popUpsManager;
    readonly IWorkstationAccountsService _accountsService;
    readonly IDiagnosticService _diagnosticService;
    readonly IVscWsCredentialsService _vscWsCredentialsService;
    readonly ILogger<CredentialsViewModel> _log;


    ObservableCollection<WsBaseCredentialsModel> _accounts;
    bool _isEmptyList;


    public ObservableCollection<WsBaseCredentialsModel> Accounts
    {
        get => _accounts;
        set
        {
            SetProperty(ref _accounts, value);
            // Reads Count of the new value, so a null assignment would throw. LoadWorkstations
            // always assigns a non-null collection.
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


    public CredentialsViewModel(INavigationService navigationService, IPopUpsManager popUpsManager, IWorkstationAccountsService accountsService, 
                               IDiagnosticService diagnosticService,IVscWsCredentialsService vscWsCredentialsService, ILogger<CredentialsViewModel> log)
    {
        _navigationService = navigationService;
        _popUpsManager = popUpsManager;
        _accountsService = accountsService;
        _diagnosticService = diagnosticService;
        _vscWsCredentialsService = vscWsCredentialsService;
        _log = log;
        CreateCommand = new Command(async () => await Create());
        // The selection runs on a thread-pool task that is not awaited, so the command returns at
        // once and navigation happens later.
        ItemSelectedCommand = new Command((account) => Task.Run(() => OnItemSelected((WsBaseCredentialsModel)account)));
    }

    async Task OnItemSelected(WsBaseCredentialsModel account)
    {
        try
        {
            // Credential types other than these two are ignored.
            if (account is VscWsCredentialsModel vscWsCredentialsModel)
            {
                // The info page needs the workstation this credential is assigned to, resolved
                // from the credential id and then by workstation id.
                var wsId = await _vscWsCredentialsService.GetAssignedToWorkstationId(vscWsCredentialsModel.Id);
                var workstation = await _accountsService.GetWorkstationByIdAsync(wsId);
                await _navigationService.NavigateToPage<VscCredentialsInfoPage>(new WorkstationCredentialParams(vscWsCredentialsModel, workstation));
            }
            else if (account is PasswordBasedWsCredentialsModel passwordBasedWsCredentialsModel)
            {
                await _navigationService.NavigateToPage<EditWorkstationAccountPage>(passwordBasedWsCredentialsModel);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error while opening workstation account details page");
        }
    }

    async Task Create()
    {
        // The scanner page needs the permission check to pass first. Otherwise the user is offered
        // a path to settings.
        if (await Methods.AskForRequiredPermissionAsync())
        {
            await _navigationService.NavigateToPage<AddWorkstationScannerPage>();
        }
        else
        {
                // OnOpenSettings runs if the user picks the settings button.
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
            // A null result becomes an empty list, so Accounts is still replaced and IsEmptyList
            // becomes true.
            var allAccounts = await _accountsService.GetAllCredentials() ?? new List<WsBaseCredentialsModel>();
            // Newest credentials are listed first, ordered by CreatedDateTime.
            allAccounts = allAccounts.OrderByDescending(a => a.CreatedDateTime).ToList();
            Accounts = new ObservableCollection<WsBaseCredentialsModel>(allAccounts);
        }
        catch (Exception ex)
        {
            // On failure Accounts keeps its previous contents.
            _log.LogError(ex.Message);
        }
    }
    async Task OnOpenSettings()
    {
        try
        {
            // Popups are closed before leaving for the settings UI.
            await _popUpsManager.CloseAllPopups();
            AppInfo.Current.ShowSettingsUI();
        }
        catch (Exception ex)
        {
            _log.LogError("Error when opening sytem settings: {exceptionMessage}", ex.Message);
            _diagnosticService.TrackError(ex);
        }
    }
}
