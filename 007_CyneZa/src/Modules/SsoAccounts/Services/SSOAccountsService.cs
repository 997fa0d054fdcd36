/*
 * Builds one combined list of SSO accounts by reading Valvavan SSO accounts and FIDO2 credentials
 * from their two services and mapping both into SSOAccountModel. The Valvavan entries come first
 * in the list, followed by the FIDO2 entries. The method keeps no state between calls, so every
 * call reads both sources again.
 */
using CyneZa.Modules.SsoAccounts.Models;
using CyneZa.Interfaces.Modules;

namespace CyneZa.Modules.SsoAccounts.Services
{
    class SSOAccountsService : ISSOAccountsService
    {
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;

        public SSOAccountsService(IValvavanSSOAccountService valvavanSSOAccountService,
                                     IAuthenticatorFido2CredentialsService fido2CredentialsService)
        {
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _fido2CredentialsService = fido2CredentialsService;
        }

        public async Task<List<SSOAccountModel>> GetAllAccountsAsync()
        {
            List<SSOAccountModel> accounts = new List<SSOAccountModel>();

            // Get Valvavan SSO accounts
            IEnumerable<ValvavanSSOAccountModel> valvavanSSOAccounts = await _valvavanSSOAccountService.GetAll();
            // Only the host is kept from ServerUrl, so the scheme, port and path are dropped. new
            // Uri throws if a stored ServerUrl is null or not an absolute URI, and that exception
            // fails the whole listing.
            accounts.AddRange(valvavanSSOAccounts.Select(x => new SSOAccountModel
            {
                Id = x.Id,
                ServerName = new Uri(x.ServerUrl).Host,
                CreatedDateTime = x.CreatedDateTime,
                LastLogonDateTime = x.LastLogonDateTime,
                UserName = x.UserName,
                IsValvavanSSOAccount = true
            }));

            // Get FIDO2 accounts
            var fido2Accounts = await _fido2CredentialsService.GetFido2Credentials(null);
            // IsValvavanSSOAccount is left unset here, which marks these entries as FIDO2. A null
            // LastLogonDateTime becomes DateTime.MinValue, the same value Create stores for a
            // Valvavan account that has never logged on.
            accounts.AddRange(fido2Accounts.Select(x => new SSOAccountModel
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
