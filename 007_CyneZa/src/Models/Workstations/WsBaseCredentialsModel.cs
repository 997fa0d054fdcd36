using CyneZa.ViewModels;

namespace CyneZa.Models.Workstations
{
    public abstract class WsBaseCredentialsModel : ViewModelBase
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string ServerUrl { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastModifiedPasswordDateTime { get; set; }
        public bool IsCloudServer { get; set; }

        // New platform SSO accounts set following id's
        public string V3SSOAccountId { get; set; }
        public string V4SSOAccountId { get; set; }

        // When a user unlocks the workstation, DisplayLogin is shown in the message line.
        // In case of Microsoft Account it will be UPN (user principal name).
        public abstract string DisplayLogin { get; }

        // Used for executing unlock operation.
        public bool IsPasswordBased => this is PasswordBasedWsCredentialsModel;

        // Used in account selection to tag domain of AzureAD credentials for shared username values
        public bool IsSharedCredentials =>
            (this as PasswordBasedWsCredentialsModel) is { } pbCredential &&
            (pbCredential.Type == AccountType.Domain || pbCredential.Type == AccountType.AzureAD);

        // Used in account selection list when no list elements have an icon
        public string AccountTypeIcon =>
            (this as PasswordBasedWsCredentialsModel) is { } pbCredential
                ? pbCredential.Type switch
                {
                    AccountType.Domain => "🌐",      // Domain/Network
                    AccountType.AzureAD => "☁\uFE0F",    // Cloud /AAD
                    AccountType.Microsoft => "📧",   // Email/Lightning
                    AccountType.Local => "🖥\uFE0F",      // Monitor
                    _ => "🔑"                        // Fallback
                }
                : "🔑";

        bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        bool _isBleUnlockUiVisible;
        public bool IsBleUnlockUiVisible
        {
            get => _isBleUnlockUiVisible;
            set => SetProperty(ref _isBleUnlockUiVisible, value);
        }
    }
}
