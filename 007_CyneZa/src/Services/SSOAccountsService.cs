using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;

namespace CyneZa.Services
{
    internal class SSOAccountsService : ISSOAccountsService
    {
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IUserProfileService _userProfileService;

        public SSOAccountsService(
            IValvavanSSOAccountService valvavanSSOAccountService,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            IUserProfileService userProfileService)
        {
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _fido2CredentialsService = fido2CredentialsService;
            _userProfileService = userProfileService;
        }

        /// <summary>
        /// From the user profile of the account's FIDO2 credential (the default profile when it has none).
        /// </summary>
        public async Task<bool> IsSsoAccountsManagementEnabledForAccountAsync(string ssoAccountId)
        {
            var profile = await _userProfileService.GetProfileForCredentialAsync(ssoAccountId);
            return profile.IsSsoAccountsManagementEnabled;
        }

        /// <summary>
        /// Legacy Valvavan SSO accounts have no user profile and can always be deleted; a FIDO2 (v4)
        /// account only where its profile enables SSO accounts management.
        /// </summary>
        public async Task<bool> CanDeleteSsoAccountAsync(string ssoAccountId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (await _valvavanSSOAccountService.GetByIdOrNull(ssoAccountId) != null)
                return true;

            cancellationToken.ThrowIfCancellationRequested();
            return await IsSsoAccountsManagementEnabledForAccountAsync(ssoAccountId);
        }

        /// <summary>
        /// Gets all accounts available on device
        /// </summary>
        public async Task<List<SSOAccountModel>> GetAllAccountsAsync()
        {
            var accounts = new List<SSOAccountModel>();

            // Add Valvavan SSO accounts
            var valvavanAccounts = await _valvavanSSOAccountService.GetAll();
            accounts.AddRange(valvavanAccounts.Select(x => new SSOAccountModel()
            {
                Id = x.Id,
                ServerName = new Uri(x.ServerUrl).Host,
                CreatedDateTime = x.CreatedDateTime,
                LastLogonDateTime = x.LastLogonDateTime,
                UserName = x.UserName,
                IsValvavanSSOAccount = true
            }));

            // Add FIDO2 credentials
            var fido2Credentials = await _fido2CredentialsService.GetFido2Credentials(null);
            accounts.AddRange(fido2Credentials.Select(x => new SSOAccountModel
            {
                Id = x.Id,
                ServerName = x.RpId,
                CreatedDateTime = x.CreatedAt,
                LastLogonDateTime = x.LastLogonDateTime ?? DateTime.MinValue,
                UserName = x.DisplayName
            }));

            return accounts;
        }
    }
}
