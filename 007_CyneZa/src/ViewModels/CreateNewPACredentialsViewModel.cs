using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// The form shared by the password-based credential pages: login, domain (domain accounts
    /// only), password and account type, with the empty-field errors of the create page strings.
    /// </summary>
    public abstract class PACredentialsFormViewModel : ViewModelBase
    {
        protected readonly IPasswordBasedWsCredentialsService _credentialsService;
        protected readonly INavigationService _navigationService;
        protected readonly IToastsManager _toastsManager;
        protected readonly ILogger _log;

        private string _userName;
        private string _domain;
        private string _password;
        private AccountTypeModel _selectedAccountType;
        private string _userNameError;
        private string _domainError;
        private string _passwordError;
        private string _accountTypeError;

        public List<AccountTypeModel> AccountTypes { get; } =
            new[] { AccountType.Local, AccountType.Domain, AccountType.Microsoft, AccountType.AzureAD }
                .Select(t => new AccountTypeModel { AccountType = t, Name = LocalizedResources.Instance[$"AccountType.{t}"] })
                .ToList();

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string Domain
        {
            get => _domain;
            set => SetProperty(ref _domain, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public AccountTypeModel SelectedAccountType
        {
            get => _selectedAccountType;
            set
            {
                SetProperty(ref _selectedAccountType, value);
                RaisePropertyChanged(nameof(IsDomainVisible));
            }
        }

        /// <summary>Only domain accounts keep a domain.</summary>
        public bool IsDomainVisible => SelectedAccountType?.AccountType == AccountType.Domain;

        public string UserNameError
        {
            get => _userNameError;
            set => SetProperty(ref _userNameError, value);
        }

        public string DomainError
        {
            get => _domainError;
            set => SetProperty(ref _domainError, value);
        }

        public string PasswordError
        {
            get => _passwordError;
            set => SetProperty(ref _passwordError, value);
        }

        public string AccountTypeError
        {
            get => _accountTypeError;
            set => SetProperty(ref _accountTypeError, value);
        }

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        protected PACredentialsFormViewModel(IPasswordBasedWsCredentialsService credentialsService,
            INavigationService navigationService, IToastsManager toastsManager, ILogger log)
        {
            _credentialsService = credentialsService;
            _navigationService = navigationService;
            _toastsManager = toastsManager;
            _log = log;

            SaveCommand = new Command(async () =>
            {
                if (!Validate())
                    return;
                try
                {
                    await Save();
                    WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
                    await LeavePage();
                }
                catch (AccountAlreadyExistsException)
                {
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["AccountAlreadyExistsException.Message"]);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error while saving the password-based credentials");
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.Generic"], ex.Message);
                }
            });
            CancelCommand = new Command(async () => await LeavePage());
        }

        protected abstract Task Save();

        /// <summary>Only the edit page may keep the stored password by leaving the field empty.</summary>
        protected virtual bool IsPasswordRequired => true;

        protected void SelectAccountType(AccountType type) =>
            SelectedAccountType = AccountTypes.FirstOrDefault(t => t.AccountType == type);

        protected PasswordBasedWsCredentialsModel FillModel(PasswordBasedWsCredentialsModel model)
        {
            model.UserName = UserName?.Trim();
            model.Type = SelectedAccountType.AccountType;
            model.Domain = IsDomainVisible ? Domain?.Trim() : null;
            model.Password = Password;
            return model;
        }

        bool Validate()
        {
            UserNameError = string.IsNullOrWhiteSpace(UserName) ? LocalizedResources.Instance["Label.CreateNewAccountPage.Username.Error.Empty"] : null;
            AccountTypeError = SelectedAccountType == null ? LocalizedResources.Instance["Label.CreateNewAccountPage.AccountType.Error"] : null;
            DomainError = IsDomainVisible && string.IsNullOrWhiteSpace(Domain) ? LocalizedResources.Instance["Label.CreateNewAccountPage.Domain.Error.Empty"] : null;
            PasswordError = IsPasswordRequired && string.IsNullOrEmpty(Password) ? LocalizedResources.Instance["Label.CreateNewAccountPage.Password.Error.Empty"] : null;
            return UserNameError == null && AccountTypeError == null && DomainError == null && PasswordError == null;
        }

        /// <summary>
        /// Back to the previous page; a page set as root (from a scan or a link) gives way to the shell.
        /// </summary>
        protected async Task LeavePage()
        {
            var stack = AppWindow.RootPage?.Navigation?.NavigationStack;
            if (stack != null && stack.Count > 1)
                await _navigationService.NavigateBack();
            else
                await _navigationService.SetRootPage<AppShell>();
        }
    }

    /// <summary>
    /// Creates a password-based credential for the workstation of a "la" code (the navigation
    /// parameter is a PCPasswordAuthEnrollParams, prefilled from the code).
    /// </summary>
    public class CreateNewPACredentialsViewModel : PACredentialsFormViewModel
    {
        private PCPasswordAuthEnrollParams _params;

        public string DesktopName => _params?.DesktopName;

        public CreateNewPACredentialsViewModel(IPasswordBasedWsCredentialsService credentialsService,
            INavigationService navigationService, IToastsManager toastsManager, ILogger<CreateNewPACredentialsViewModel> log)
            : base(credentialsService, navigationService, toastsManager, log)
        {
        }

        protected override async Task Save()
        {
            var model = FillModel(new PasswordBasedWsCredentialsModel
            {
                ServerUrl = _params?.ServerUrl,
                // A legacy Valvavan account is a V3 SSO account, any other a FIDO2 (V4) one.
                V3SSOAccountId = _params?.SSOAccountModel?.IsValvavanSSOAccount == true ? _params.SSOAccountModel.Id : null,
                V4SSOAccountId = _params?.SSOAccountModel?.IsValvavanSSOAccount == false ? _params.SSOAccountModel.Id : null,
            });
            await _credentialsService.CreateAccountAsync(model, _params?.WorkstationId, _params?.DesktopName);
            _log.LogInformation("Password-based credentials created for workstation {Workstation}", _params?.DesktopName);
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is PCPasswordAuthEnrollParams enrollParams)
            {
                _params = enrollParams;
                UserName = enrollParams.UserName;
                Domain = enrollParams.Domain;
                SelectAccountType(enrollParams.AccountType);
                RaisePropertyChanged(nameof(DesktopName));
            }
            return base.OnNavigatingTo(parameter);
        }
    }
}
