/*
 * Declares async SSO account queries: listing all accounts plus two per-account boolean checks,
 * the deletion check accepting cancellation.
 */
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Modules.SSO.Services
{
    public interface ISSOAccountsService
    {
        Task<List<SSOAccountModel>> GetAllAccountsAsync();
        Task<bool> IsSsoAccountsManagementEnabledForAccountAsync(string ssoAccountId);
        Task<bool> CanDeleteSsoAccountAsync(string ssoAccountId, CancellationToken cancellationToken = default);
    }
}
