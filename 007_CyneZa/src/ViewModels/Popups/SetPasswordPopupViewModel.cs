using CyneZa.Interfaces.Modules;
using CyneZa.ViewModels;
using System.Windows.Input;

namespace CyneZa.Popups.SetPasswordPopup;

/// <summary>
/// Built by PopUpsManager.ShowSetPasswordPopupAsync, which awaits the completion source: it gets
/// the typed password on confirm and null on cancel.
/// </summary>
public class SetPasswordPopupViewModel : ViewModelBase
{
    private readonly TaskCompletionSource<string?> _completion;
    private readonly IPopUpsManager _popUpsManager;
    private string _password;

    /// <summary>The account the password is asked for.</summary>
    public string Login { get; }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public ICommand ConfirmCommand { get; }
    public ICommand CancelCommand { get; }

    public SetPasswordPopupViewModel(string login, TaskCompletionSource<string?> completion, IPopUpsManager popUpsManager)
    {
        Login = login;
        _completion = completion;
        _popUpsManager = popUpsManager;

        ConfirmCommand = new Command(async () =>
        {
            if (!string.IsNullOrEmpty(Password))
                await Close(Password);
        });
        CancelCommand = new Command(async () => await Close(null));
    }

    async Task Close(string? result)
    {
        await _popUpsManager.ClosePopups<SetPasswordPopup>();
        _completion.TrySetResult(result);
    }
}
