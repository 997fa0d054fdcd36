/*
 * Declares an async contract that builds and saves Vsc credentials for a user on a workstation,
 * and a check on whether a user name is unique for a given workstation and server.
 */
using CyneZa.Models.Workstations;
using System.Threading.Tasks;

namespace CyneZa.Interfaces.Services;

public interface IEntraIdVscAuthCredentialsService
{
    /// <summary>
    /// Resolves to the saved model built from every argument passed in.
    /// </summary>
    Task<VscAuthCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId,
                                                                   string desktopName,
                                                                   string vscName,
                                                                   string userName,
                                                                   string domain,
                                                                   string pin,
                                                                   char offlineId,
                                                                   string serverUrl,
                                                                   bool isCloudServer);
    /// <summary>
    /// Only username, workstationId and serverUrl form the key checked for uniqueness.
    /// </summary>
    Task<bool> AreCredentialsUnique(string username, string workstationId, string serverUrl);
}
