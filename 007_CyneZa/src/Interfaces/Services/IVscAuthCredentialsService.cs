/*
 * Contract for VSC credential records tied to a workstation: listing, creating, editing and
 * deleting them, reading their PIN and offline password, and managing the HOTP secret behind
 * offline passwords. It also offers duplicate checks and a lookup by user, workstation and server.
 * The methods pass VscAuthCredentialsModel instances, or a record id, to say which record they act
 * on.
 */
using CyneZa.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.Interfaces.Services
{
    public interface IVscAuthCredentialsService
    {
        Task<List<VscAuthCredentialsModel>> GetAllVscCredentialsAsync();

        /// <summary>
        /// Builds a new credentials record from its values and returns it as a model; the offline
        /// id is a single char, matching VscAuthCredentialsModel.OfflineId.
        /// </summary>
        Task<VscAuthCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId,
                                                                       string desktopName,
                                                                       string vscName,
                                                                       string userName,
                                                                       string domain,
                                                                       string fullDomain,
                                                                       string pin,
                                                                       char offlineId,
                                                                       string serverUrl,
                                                                       bool isCloudServer,
                                                                       string sSOAccountId);

        Task EditVscCredentialsAsync(VscAuthCredentialsModel credentialsModel);

        Task DeleteVscCredentialsAsync(VscAuthCredentialsModel credentialsModel);

        Task<string> GetPinAsync(string id);
        /// <summary>
        /// Same lookup as the id overload above, but it takes the whole model.
        /// </summary>
        Task<string> GetPinAsync(VscAuthCredentialsModel credentialsModel);

        /// <summary>
        /// The code length is a byte and the maximum count a uint, the same types as the model's
        /// OtpCodeLength and HotpMaxCounts.
        /// </summary>
        Task UpdateHotpSecret(VscAuthCredentialsModel credentialsModel, byte[] hotpSecret, byte hotpCodeLength, uint maxCounts);

        Task<string> GetOfflinePasswordAsync(VscAuthCredentialsModel vscAuthCredentialsModel);

        Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl);
        /// <summary>
        /// Unlike AreCredentialsUnique, this variant takes no domain, so duplicates are judged by
        /// user name, workstation and server URL only.
        /// </summary>
        Task<bool> AreCredentialsUniqueEntraId(string username, string workstationId, string serverUrl);

        Task DeleteHotpSecret(VscAuthCredentialsModel credentialsModel);

        /// <summary>
        /// Looks up a record by the same four values AreCredentialsUnique compares.
        /// </summary>
        Task<VscAuthCredentialsModel> GetVscCredentials(string username, string domain, string workstationId, string serverUrl);
    }
}
