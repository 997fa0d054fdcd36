/*
 * Moves one stored account onto a new SSO account record. Run reads the server address, vault id,
 * user id and user name from preferences, creates the account under a fresh GUID and marks the app
 * registered. It then deletes the old keys and the OTP secret, so the reads must come first. Last,
 * every password-based account and VSC credential is pointed at the same server address.
 */
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;

namespace CyneZa.Procedures
{
    internal class SingleSSOAccountMigrationProc
    {
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IPasswordBasedAccountsService _passwordBasedAccountsService;
        private readonly IVscAuthCredentialsService _vscAuthCredentialsService;

        public SingleSSOAccountMigrationProc(IValvavanSSOAccountService valvavanSSOAccountService, IPasswordBasedAccountsService passwordBasedAccountsService, IVscAuthCredentialsService vscAuthCredentialsService)
        {
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _passwordBasedAccountsService = passwordBasedAccountsService;
            _vscAuthCredentialsService = vscAuthCredentialsService;
        }

        public async Task Run()
        {
            // A new random GUID string on each run, so repeated runs create separate records.
            var id = Guid.NewGuid().ToString();
            // A missing key yields an empty string. The server address key is never removed here
            // and is reused for the workstation accounts.
            string serverUrl = Preferences.Get(Defines.SERVER_ADDRESS_KEY, string.Empty);

            string swVaultId = Preferences.Get(Defines.SW_VAULT_ID_KEY, string.Empty);
            string userId = Preferences.Get(Defines.DOMAIN_USER_ID_KEY, string.Empty);
            string name = Preferences.Get(Defines.USER_NAME_KEY, string.Empty);

            await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters
                {
                    Id = id,
                    ServerUrl = serverUrl,
                    SwVaultId = swVaultId,
                    UserId = userId,
                    UserName = name
                });

            // This is reached only after Create completes; if Create throws, the old keys below
            // stay in place.
            Preferences.Set(Defines.IS_REGISTERED, true);

            // Remove old valvavan account data
            Preferences.Remove(Defines.SW_VAULT_ID_KEY);
            Preferences.Remove(Defines.DOMAIN_USER_ID_KEY);
            Preferences.Remove(Defines.USER_NAME_KEY);

            SecureStorage.Remove(Defines.OTP_SECRET_KEY);

            await UpdateWorkstationAccounts(serverUrl);
        }

        private async Task UpdateWorkstationAccounts(string serverUrl)
        {
            var passwordBasedAccounts = await _passwordBasedAccountsService.GetAllAccountsAsync();

            foreach (var account in passwordBasedAccounts)
            {
                account.ServerUrl = serverUrl;
                // The stored password is blanked on every migrated account.
                account.Password = string.Empty;

                if (account.Type == AccountType.Domain)
                {
                    var userNameParts = account.UserName.Split('\\');
                    if (userNameParts.Length > 1)
                        account.UserName = userNameParts[1];
                }
                else
                {
                    // Non-domain accounts take their display login as the user name.
                    account.UserName = account.DisplayLogin;
                }

                await _passwordBasedAccountsService.EditAccountAsync(account);
            }

            var vscCredentials = await _vscAuthCredentialsService.GetAllVscCredentialsAsync();

            // Only the server URL changes on these credentials.
            foreach (var credential in vscCredentials)
            {
                credential.ServerUrl = serverUrl;
                await _vscAuthCredentialsService.EditVscCredentialsAsync(credential);
            }
        }
    }
}
