/*
 * Creates and stores VSC credential records through an injected file manager. Before creating a
 * record, it loads every stored record and rejects the new one if an existing record has the same
 * workstation ID, user name and server URL. Otherwise it fills a new entity with a fresh GUID, the
 * encrypted PIN and a local creation time, saves it, and returns its model form.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using CyneZa.Security;

namespace CyneZa.Services
{
    class EntraIdVscAuthCredentialsService : IEntraIdVscAuthCredentialsService
    {
        private readonly IFileManager<VscAuthCredentials> _fileManager;

        public EntraIdVscAuthCredentialsService(IFileManager<VscAuthCredentials> fileManager)
        {
            _fileManager = fileManager;
        }

        public async Task<VscAuthCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId, string desktopName, string vscName, string userName, string domain, string vscPin, char offlineId, string serverUrl, bool isCloudServer)
        {
            // Only workstation ID, user name and server URL decide a duplicate. A second record
            // that differs only in domain, desktop name or VSC name is still rejected.
            var areCredentialsUnique = await AreCredentialsUnique(userName, workstationId, serverUrl);

            if (!areCredentialsUnique)
            {
                throw new Exception("Such credentials already exist");
            }

            VscAuthCredentials vscAuthCredentials = new VscAuthCredentials();
            vscAuthCredentials.Id = Guid.NewGuid().ToString();
            vscAuthCredentials.VscName = vscName;
            vscAuthCredentials.UserName = userName;
            vscAuthCredentials.Domain = domain;
            vscAuthCredentials.WorkstationId = workstationId;
            vscAuthCredentials.DesktopName = desktopName;
            vscAuthCredentials.OfflineId = offlineId;
            vscAuthCredentials.ServerUrl = serverUrl;
            vscAuthCredentials.IsCloudServer = isCloudServer;
            // Only the encrypted form of the PIN is kept on the entity that gets saved.
            vscAuthCredentials.Pin = CryptoHelper.Encrypt(vscPin);
            // DateTime.Now is local time, not UTC.
            vscAuthCredentials.CreatedDateTime = DateTime.Now;
            _fileManager.Save(vscAuthCredentials);

            return vscAuthCredentials.ToModel();
        }

        /// <summary>
        /// The comparison uses string ==, which is ordinal and case-sensitive, so "Alice" and
        /// "alice" count as different users. An empty store yields true.
        /// </summary>
        public async Task<bool> AreCredentialsUnique(string username, string workstationId, string serverUrl)
        {
            List<VscAuthCredentials> credentials = await GetVscAuthCredentials();

            return !credentials.Any(c => c.WorkstationId == workstationId &&
                                         c.UserName == username &&
                                         c.ServerUrl == serverUrl);
        }

        /// <summary>
        /// Reads the whole stored list on each call; nothing is cached between calls.
        /// </summary>
        async Task<List<VscAuthCredentials>> GetVscAuthCredentials()
        {
            List<VscAuthCredentials> credentials = await _fileManager.GetAllAsync();
            return credentials;
        }
    }
}
