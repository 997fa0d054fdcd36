using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Messages;
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Models.Workstations;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Edits or deletes a password-based credential. The navigation parameter is the credential
    /// itself or a WorkstationCredentialParams holding it. An empty password keeps the stored one.
    /// </summary>
    public class EditWorkstationAccountViewModel : PACredentialsFormViewModel
    {
        private readonly IPopUpsManager _popUpsManager;
        private PasswordBasedWsCredentialsModel _account;

        public string Title => _account?.DisplayLogin;

        public ICommand DeleteCommand { get; }

        protected override bool IsPasswordRequired => false;

        public EditWorkstationAccountViewModel(IPasswordBasedWsCredentialsService credentialsService,
            INavigationService navigationService, IToastsManager toastsManager, IPopUpsManager popUpsManager,
            ILogger<EditWorkstationAccountViewModel> log)
            : base(credentialsService, navigationService, toastsManager, log)
        {
            _popUpsManager = popUpsManager;
            DeleteCommand = new Command(async () => await _popUpsManager.ShowConfirmationPopup(
                LocalizedResources.Instance["Label.DeleteConfirmationPopup.Title"],
                LocalizedResources.Instance["Label.DeleteConfirmationPopup.Message"],
                LocalizedResources.Instance["Button.Delete"],
                OnDeleteConfirmed,
                isCritical: true));
        }

        protected override async Task Save()
        {
            await _credentialsService.EditAccountAsync(FillModel(_account));
        }

        async Task OnDeleteConfirmed()
        {
            try
            {
                await _credentialsService.DeleteAccountAsync(_account);
                WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
                await LeavePage();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while deleting the password-based credentials");
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.Generic"], ex.Message);
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            var account = parameter as PasswordBasedWsCredentialsModel
                          ?? (parameter as WorkstationCredentialParams)?.Credential as PasswordBasedWsCredentialsModel;
            if (account == null)
                return;

            try
            {
                // Reloaded so the form starts from the stored values.
                _account = await _credentialsService.GetCredentialsByIdAsync(account.Id) ?? account;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while loading the password-based credentials");
                _account = account;
            }

            // The stored login carries the type prefix ("CORP\bob", ".\bob"); the form holds the name alone.
            var login = _account.UserName ?? string.Empty;
            UserName = login.Contains('\\') ? login[(login.IndexOf('\\') + 1)..] : login;
            Domain = _account.Domain;
            Password = string.Empty;
            SelectAccountType(_account.Type);
            RaisePropertyChanged(nameof(Title));
        }
    }
}
