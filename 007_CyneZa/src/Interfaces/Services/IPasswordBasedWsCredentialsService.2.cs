/*
 * Declares an asynchronous contract for password-based workstation credential accounts. It covers
 * listing, fetching, creating, editing and deleting account models, and moving an account to
 * another workstation id. It checks uniqueness across username, domain, workstation id and server
 * URL, and reads or sets a stored password by account id.
 */
using CyneZa.Models.Workstations;

namespace CyneZa.Interfaces.Services;

public interface IPasswordBasedWsCredentialsService
{
    /* Account management */
    Task<bool> HasAccountsAsync();
    /// <summary>
    /// The nullable result type allows the lookup to yield no model for an id.
    /// </summary>
    Task<PasswordBasedWsCredentialsModel?> GetCredentialsByIdAsync(string credentialsId);
    Task<List<PasswordBasedWsCredentialsModel>> GetAllAccountsAsync();
    /// <summary>
    /// The workstationId and desktopName parameters default to null, so callers may omit either or
    /// both.
    /// </summary>
    Task<PasswordBasedWsCredentialsModel> CreateAccountAsync(PasswordBasedWsCredentialsModel credentials, string? workstationId = null, string? desktopName = null);
    Task<PasswordBasedWsCredentialsModel> EditAccountAsync(PasswordBasedWsCredentialsModel account);
    Task EditWorkstationId(string accountId, string newWorkstationId);
    Task DeleteAccountAsync(PasswordBasedWsCredentialsModel accountModel);
    Task<bool> IsAccountUnique(string username, string domain, string workstationId, string serverUrl);
    /* PasswordOnly credentials storage */
    Task<string?> GetPassword(string accountId);
    Task SetPasswordAsync(string accountId, string password);
}
