using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models.Workstations;
using CyneZa.Modules;
using CyneZa.ViewModels;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.Popups.OfflinePasswordPopup;

/// <summary>
/// Shows the next offline password of a VSC credential (PopUpsManager.ShowOfflinePasswordPopup
/// hands the credential over as the navigation parameter). Each opening uses up one password.
/// </summary>
public class OfflinePasswordViewModel : ViewModelBase
{
    private readonly IVscWsCredentialsService _vscWsCredentialsService;
    private readonly ILogger<OfflinePasswordViewModel> _log;

    private string _password;
    private bool _isError;
    private string _leftAttempts;

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    /// <summary>True when no password could be given out.</summary>
    public bool IsError
    {
        get => _isError;
        set => SetProperty(ref _isError, value);
    }

    public string LeftAttempts
    {
        get => _leftAttempts;
        set => SetProperty(ref _leftAttempts, value);
    }

    public ICommand CloseCommand { get; }

    public OfflinePasswordViewModel(IVscWsCredentialsService vscWsCredentialsService, ILogger<OfflinePasswordViewModel> log)
    {
        _vscWsCredentialsService = vscWsCredentialsService;
        _log = log;

        CloseCommand = new Command(async () => await PopUpsManager.CloseAll());
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        if (parameter is not VscWsCredentialsModel credentials)
            return;

        try
        {
            Password = await _vscWsCredentialsService.GetOfflinePasswordAsync(credentials);
            IsError = string.IsNullOrEmpty(Password);
        }
        catch (AllOfflinePasswordsIsUsedException ex)
        {
            _log.LogWarning(ex.Message);
            Password = string.Empty;
            IsError = true;
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error while getting the offline password");
            Password = string.Empty;
            IsError = true;
        }

        LeftAttempts = $"{LocalizedResources.Instance["Label.OfflinePasswordPopup.LeftAttempts"]}: {credentials.NumberOfLeftOfflinePasswords}";
    }
}
