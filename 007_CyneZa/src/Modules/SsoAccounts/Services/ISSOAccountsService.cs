/*
 * Declares one asynchronous query that returns SSO accounts as a list of SSOAccountModel.
 */
using CyneZa.Modules.SsoAccounts.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts.Services
{
    public interface ISSOAccountsService
    {
        Task<List<SSOAccountModel>> GetAllAccountsAsync();

    }
}
