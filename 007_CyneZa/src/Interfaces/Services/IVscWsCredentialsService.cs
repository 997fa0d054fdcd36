/*
 * Manages VSC workstation credential records by listing, creating, editing, deleting and looking
 * them up by id or by identity. It also reads a stored PIN, sets or deletes a HOTP secret, and
 * produces an offline password.
 */
using CyneZa.Models.Workstations;

namespace CyneZa.Interfaces.Services
{
    public interface IVscWsCredentialsService
    {
        Task<List<VscWsCredentialsModel>> GetAllVscCredentialsAsync();
        /// <summary>
        /// offlineId is a single char; serverUrl, isCloudServer and serverAccountId tie the record
        /// to a server, and the created model is returned.
        /// </summary>
        Task<VscWsCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId, string desktopName, string vscName, string userName, string domain, string fullDomain, string pin, char offlineId, string serverUrl, bool isCloudServer, string serverAccountId);
        Task EditVscCredentialsAsync(VscWsCredentialsModel credentialsModel);
        Task DeleteVscCredentialsAsync(VscWsCredentialsModel credentialsModel);
        Task<string> GetPinAsync(string id);
        /// <summary>
        /// maxCounts is unsigned, so a negative count cannot be passed.
        /// </summary>
        Task UpdateHotpSecret(VscWsCredentialsModel credentialsModel, byte[] hotpSecret, byte hotpCodeLength, uint maxCounts);
        Task<string> GetOfflinePasswordAsync(VscWsCredentialsModel vscAuthCredentialsModel);
        /// <summary>
        /// Uniqueness is keyed on username, domain, workstation id and server URL; the Entra ID
        /// variant below leaves out the domain.
        /// </summary>
        Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl);
        /// <summary>
        /// Checks if there is already saved credentials with provided parameters
        /// </summary>
        Task<bool> AreCredentialsUniqueEntraId(string username, string workstationId, string serverUrl);
        Task DeleteHotpSecret(VscWsCredentialsModel credentialsModel);
        Task<VscWsCredentialsModel> GetVscCredentials(string username, string domain, string workstationId, string serverUrl);
        Task<VscWsCredentialsModel> GetCredentialsByIdAsync(string id);
        Task<string> GetAssignedToWorkstationId(string id);
    }
}
