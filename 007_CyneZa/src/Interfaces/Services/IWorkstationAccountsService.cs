/*
 * Declares an asynchronous contract for reading workstation accounts and credentials, assigning
 * shared credentials to workstations, and migrating data to a database; every member returns a
 * Task.
 */
using CyneZa.Models.Workstations;

namespace CyneZa.Interfaces.Services;

public interface IWorkstationAccountsService
{
    Task<List<WorkstationAccountModel>> GetAllWorkstationAccounts();
    Task<WorkstationAccountModel?> GetWorkstationByIdAsync(string id);
    Task<List<WsBaseCredentialsModel>> GetAllCredentials();
    Task<int> MigrateToDatabaseAsync();
    Task<List<WsBaseCredentialsModel>> GetAllSharedCredentials(string? serverUrl = null);
    /// <summary>
    /// Like the shared-credential query, this takes an optional server URL defaulting to null, so
    /// callers may omit it.
    /// </summary>
    Task<List<WsBaseCredentialsModel>> GetAvailableUnassignedCredentials(string? serverUrl = null);
    Task<bool> AssignCredentialToWorkstation(string workstationId, string workstationName, string credentialId);
    Task UnassignCredential(string workstationId, string credentialId);
    Task<int> AddV4LinkToWorkstationCredentialsAsync(string oldV3AccountId, string newV4CredentialId);
    Task ClearSSOAccountLinkAsync(string credentialId, bool isPasswordBased, bool clearV3);
}
