/*
 * Lists SSO accounts and answers per-account questions about whether management is enabled and
 * whether deletion is allowed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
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
