/*
 * Declares the asynchronous contract for password-based workstation credential accounts: checking
 * whether any exist, lookup by id, listing, creation, editing, deletion, moving an account to
 * another workstation, and reading or setting its password by account id.
 */
using CyneZa.Models.Workstations;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace CyneZa.Interfaces.Services
{
    public interface IPasswordBasedWsCredentialsService
    {
        Task<bool> HasAccountsAsync();
        Task<PasswordBasedWsCredentialsModel> GetCredentialsByIdAsync(string credentialsId);
        Task<List<PasswordBasedWsCredentialsModel>> GetAllAccountsAsync();
        /// <summary>
        /// Both optional arguments default to null, so an account can be created without a
        /// workstation or desktop name.
        /// </summary>
        Task<PasswordBasedWsCredentialsModel> CreateAccountAsync(
            PasswordBasedWsCredentialsModel credentials,
            string workstationId = null,
            string desktopName = null);
        Task<PasswordBasedWsCredentialsModel> EditAccountAsync(PasswordBasedWsCredentialsModel account);
        Task EditWorkstationId(string accountId, string newWorkstationId);
        Task DeleteAccountAsync(PasswordBasedWsCredentialsModel accountModel);
        Task<string> GetPassword(string accountId);
        Task SetPasswordAsync(string accountId, string password);
    }
}
