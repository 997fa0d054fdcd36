/*
 * Contract for stored password-based workstation accounts: existence checks, listing, create, edit
 * and delete, moving an account to another workstation by id, a uniqueness check and reading a
 * password by account id.
 */
using CyneZa.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.Interfaces.Services
{
    public interface IPasswordBasedAccountsService
    {
        Task<bool> HasAccountsAsync();
        bool HasAccounts();

        Task<List<PasswordBasedAccountModel>> GetAllAccountsAsync();

        Task<PasswordBasedAccountModel> CreateAccountAsync(PasswordBasedAccountModel account);

        Task<PasswordBasedAccountModel> EditAccountAsync(PasswordBasedAccountModel account);

        Task EditWorkstationId(string accountId, string newWorkstationId);

        Task DeleteAccountAsync(PasswordBasedAccountModel accountModel);

        /// <summary>
        /// Uniqueness is keyed on user name, domain, workstation and server URL, the same four
        /// values the VSC credentials service checks.
        /// </summary>
        Task<bool> IsAccountUnique(string username, string domain, string workstationId, string serverUrl);
        Task<string> GetPassword(string accountId);
    }
}
