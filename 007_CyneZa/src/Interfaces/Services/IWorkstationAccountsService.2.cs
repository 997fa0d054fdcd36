/*
 * Declares asynchronous operations on workstation accounts and their credentials. It covers
 * lookups, and listing shared or unassigned credentials with an optional server URL. It also
 * covers assigning and unassigning credentials, migration and v3-to-v4 linking with int results,
 * per-workstation BLE device ids, and clearing SSO links.
 */
using CyneZa.Models.Workstations;

namespace CyneZa.Interfaces.Services;

public interface IWorkstationAccountsService
{
    Task<List<WorkstationAccountModel>> GetAllWorkstationAccounts();
    /// <summary>
    /// The nullable result type allows the lookup to yield no workstation for an id.
    /// </summary>
    Task<WorkstationAccountModel?> GetWorkstationByIdAsync(string id);
    Task<List<WsBaseCredentialsModel>> GetAllCredentials();
    Task<int> MigrateToDatabaseAsync();

    /// <summary>
    /// The serverUrl parameter defaults to null here and in the next method, so both can be called
    /// with no argument.
    /// </summary>
    Task<List<WsBaseCredentialsModel>> GetAllSharedCredentials(string? serverUrl = null);
    Task<List<WsBaseCredentialsModel>> GetAvailableUnassignedCredentials(string? serverUrl = null);
    Task<bool> AssignCredentialToWorkstation(string workstationId, string workstationName, string credentialId);
    Task UnassignCredential(string workstationId, string credentialId);

    Task<int> AddV4LinkToWorkstationCredentialsAsync(string oldV3AccountId, string newV4CredentialId);

    /// <summary>
    /// The nullable Guid allows a workstation to have no BLE device id.
    /// </summary>
    Task<Guid?> GetBleDeviceIdForWorkstationAsync(string workstationId);
    Task SetBleDeviceIdForWorkstationAsync(string workstationId, Guid bleDeviceId);

    Task ClearSSOAccountLinkAsync(string credentialId, bool isPasswordBased, bool clearV3);
}
