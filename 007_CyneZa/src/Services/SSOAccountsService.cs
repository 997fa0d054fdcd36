using CyneZa.Interfaces.Services;
using CyneZa.Models;

namespace CyneZa.Services
{
    internal class SSOAccountsService : ISSOAccountsService
    {
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;

        public SSOAccountsService(
            IValvavanSSOAccountService valvavanSSOAccountService,
            IAuthenticatorFido2CredentialsService fido2CredentialsService)
        {
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _fido2CredentialsService = fido2CredentialsService;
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
