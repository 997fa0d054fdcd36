/*
 * Stores VSC workstation credentials through Entity Framework Core and links each one to a
 * workstation account row, whose VscWsCredentialsIds list holds the credential IDs. Each public
 * method opens its own context from the factory and disposes it in a finally block, so no tracked
 * entities carry over between calls. Creation first checks that the login, normalized domain and
 * server URL are unique on the workstation, then adds the entity and links or creates the
 * workstation account in one SaveChanges. The PIN and the HOTP secret are kept encrypted through
 * CryptoHelper. Offline passwords come from the decrypted secret and a stored counter that
 * advances on each call until HotpMaxCounts is reached.
 */
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyneZa.Exceptions;
using CyneZa.Security;
using Microsoft.Extensions.Logging;
using Communication.Security;
using CyneZa.Utils;

namespace CyneZa.Services
{
    /// <summary>
    /// Entity-to-model mapping keeps one convention: a null LastLogonTime in storage becomes
    /// DateTime.MinValue in the model. EditVscCredentialsAsync reverses that mapping when it
    /// writes.
    /// </summary>
    public class VscWsCredentialsService : IVscWsCredentialsService
    {
        /// <summary>
        /// The factory is used instead of one injected context, so each method gets a fresh,
        /// short-lived ApplicationContext.
        /// </summary>
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly ILogger<VscWsCredentialsService> _logger;

        public VscWsCredentialsService(IDbContextFactory<ApplicationContext> dbContextFactory, ILogger<VscWsCredentialsService> logger)
        {
            _dbContextFactory = dbContextFactory;
            _logger = logger;
        }

        /// <summary>
        /// Either all changes are saved together or, if the uniqueness check fails, nothing is
        /// saved. The change set is the new credential plus the workstation link, which is either a
        /// list update or a new account.
        /// </summary>
        public async Task<VscWsCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId, string desktopName, string vscName, string userName, string domain, string fullDomain, string vscPin,
            char offlineId, string serverUrl, bool isCloudServer, string serverAccountId)
        {
            // One context serves both the duplicate check and the insert, so the check reads the
            // same database state the insert is built from.
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                // Check for duplicate credentials (same username, domain, serverUrl) on this workstation
                bool credentialsAreUnique = await AreCredentialsUnique(userName, domain, workstationId, serverUrl, dbContext);

                if (!credentialsAreUnique)
                {
                    // A plain Exception carries the duplicate case to the caller, and no rows are
                    // added.
                    throw new Exception("Such credentials already exist");
                }

                var credentialId = Guid.NewGuid().ToString();
                var now = DateTime.UtcNow;

                // Create new VSC credentials
                var credentials = new VscWsCredentials
                {
                    Id = credentialId,
                    VscName = vscName,
                    Login = userName,
                    ServerUrl = serverUrl,
                    CreatedDateTime = now,
                    Domain = string.IsNullOrWhiteSpace(domain) ? null : domain,
                    FullDomain = string.IsNullOrWhiteSpace(fullDomain) ? null : fullDomain,
                    Pin = CryptoHelper.Encrypt(vscPin),
                    OfflineId = offlineId,
                    IsCloudServer = isCloudServer,
                    V3SSOAccountId = !isCloudServer && !string.IsNullOrWhiteSpace(serverAccountId) ? serverAccountId : null,
                    V4SSOAccountId = isCloudServer && !string.IsNullOrWhiteSpace(serverAccountId) ? serverAccountId : null,

                    // Default values for HOTP
                    OtpCodeLength = 0,
                    HotpMaxCounts = 0,
                    Counter = 0,
                    HasOfflinePassword = false,
                    HotpSecret = null,
                    LastLogonTime = null
                };

                // AddAsync only stages the entity, and nothing reaches the database until the
                // SaveChangesAsync below.
                await dbContext.VscWsCredentials.AddAsync(credentials);

                // Link credentials to existing workstation using WorkstationId
                var existing = await dbContext.WorkstationAccounts
                    .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

                if (existing != null)
                {
                    // Appending to the tracked entity's list is enough for SaveChangesAsync to
                    // persist the new link.
                    existing.VscWsCredentialsIds.Add(credentialId);
                }
                else
                {
                    // With no account yet for this workstation, a new one is created whose VSC
                    // list holds only the new credential. Its password-based list starts empty so
                    // that DeleteVscCredentialsAsync can check Count on it later.
                    var workstation = new WorkstationAccount
                    {
                        Id = Guid.NewGuid().ToString(),
                        WorkstationId = workstationId,
                        DesktopName = desktopName,
                        CreatedDateTime = now,
                        PasswordBasedWsCredentialsIds = new List<string>(),
                        VscWsCredentialsIds = new List<string> { credentialId }
                    };
                    await dbContext.WorkstationAccounts.AddAsync(workstation);
                }

                // The credential insert and the workstation change are committed in this single
                // call.
                await dbContext.SaveChangesAsync();

                _logger.LogInformation($"Created VSC credentials: {userName} on workstation {workstationId}");

                // Return model
                return new VscWsCredentialsModel
                {
                    Id = credentialId,
                    VscName = vscName,
                    UserName = userName,
                    Domain = domain ?? string.Empty,
                    FullDomain = fullDomain ?? string.Empty,
                    CreatedDateTime = now,
                    LastLogonTime = DateTime.MinValue,
                    OfflineId = offlineId,
                    ServerUrl = serverUrl,
                    IsCloudServer = isCloudServer,
                    V3SSOAccountId = !isCloudServer ? serverAccountId : null,
                    V4SSOAccountId = isCloudServer ? serverAccountId : null,
                    HasOfflinePassword = false,
                    Counter = 0,
                    HotpMaxCounts = 0,
                    OtpCodeLength = 0,
                    LastModifiedPasswordDateTime = now
                };
            }
            finally
            {
                // Always runs, so the context is released even when the duplicate check throws.
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Removes the credential and unlinks its ID from every workstation account that lists it.
        /// An account left with neither password-based nor VSC credentials is deleted in the same
        /// save.
        /// </summary>
        public async Task DeleteVscCredentialsAsync(VscWsCredentialsModel credentialsModel)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                // Find the credentials
                var credentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);

                // An unknown ID only logs a warning, and no workstation lists are changed.
                if (credentials == null)
                {
                    _logger.LogWarning($"VSC credentials with id '{credentialsModel.Id}' not found for deletion");
                    return;
                }

                // Find all workstations that reference these credentials
                var workstations = await dbContext.WorkstationAccounts
                    .Where(w => w.VscWsCredentialsIds.Contains(credentialsModel.Id))
                    .ToListAsync();

                // Remove credentials from all referencing workstations
                foreach (var workstation in workstations)
                {
                    workstation.VscWsCredentialsIds.Remove(credentialsModel.Id);

                    // Remove workstation if it has no credentials left
                    if (workstation.PasswordBasedWsCredentialsIds.Count == 0 &&
                        workstation.VscWsCredentialsIds.Count == 0)
                    {
                        dbContext.WorkstationAccounts.Remove(workstation);
                    }
                }

                // Delete the credentials
                dbContext.VscWsCredentials.Remove(credentials);

                // Unlinking, removing the workstations and deleting the credential are committed
                // together.
                await dbContext.SaveChangesAsync();

                _logger.LogInformation($"Deleted VSC credentials: {credentials.Login} (ID: {credentialsModel.Id})");
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Writes back only LastLogonTime and ServerUrl from the model, and all other stored fields
        /// stay as they are. An ID that is not found does nothing, with no error and no log entry.
        /// </summary>
        public async Task EditVscCredentialsAsync(VscWsCredentialsModel credentialsModel)
        {
            if (credentialsModel == null)
                throw new ArgumentNullException(nameof(credentialsModel));

            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var existingCredentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);

                if (existingCredentials != null)
                {
                    // MinValue is the model's marker for "never logged on", so it is stored as
                    // null, the reverse of what the read methods do.
                    existingCredentials.LastLogonTime = credentialsModel.LastLogonTime == DateTime.MinValue
                        ? null
                        : credentialsModel.LastLogonTime;
                    existingCredentials.ServerUrl = credentialsModel.ServerUrl;

                    await dbContext.SaveChangesAsync();

                    _logger.LogInformation($"Edited VSC credentials (ID: {credentialsModel.Id})");
                }
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Projects every stored credential straight into models inside the query. AsNoTracking
        /// fits because nothing is modified. The PIN and the HOTP secret are left out of the
        /// projection. Domain and FullDomain pass through as stored, so they may be null here,
        /// unlike in GetVscCredentials.
        /// </summary>
        public async Task<List<VscWsCredentialsModel>> GetAllVscCredentialsAsync()
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var credentialsList = await dbContext.VscWsCredentials
                    .AsNoTracking()
                    .Select(credential => new VscWsCredentialsModel()
                    {
                        Id = credential.Id,
                        VscName = credential.VscName,
                        UserName = credential.Login,
                        Domain = credential.Domain,
                        FullDomain = credential.FullDomain,
                        OfflineId = credential.OfflineId,
                        ServerUrl = credential.ServerUrl,
                        IsCloudServer = credential.IsCloudServer,
                        V3SSOAccountId = credential.V3SSOAccountId,
                        V4SSOAccountId = credential.V4SSOAccountId,
                        CreatedDateTime = credential.CreatedDateTime,
                        OtpCodeLength = credential.OtpCodeLength,
                        HotpMaxCounts = credential.HotpMaxCounts,
                        Counter = credential.Counter,
                        HasOfflinePassword = credential.HasOfflinePassword,
                        LastLogonTime = credential.LastLogonTime ?? DateTime.MinValue,
                    })
                    .ToListAsync();

                return credentialsList;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Returns the decrypted PIN. An unknown ID and a record with a blank stored PIN both give
        /// an empty string rather than null or an exception.
        /// </summary>
        public async Task<string> GetPinAsync(string id)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var credentials = await dbContext.VscWsCredentials.FindAsync(id);

                if (credentials != null && !string.IsNullOrWhiteSpace(credentials.Pin))
                {
                    string decrypt = CryptoHelper.Decrypt(credentials.Pin);
                    return decrypt;
                }

                return string.Empty;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Stores a new HOTP secret and restarts the password sequence at counter 0 with the given
        /// maximum and code length. HasOfflinePassword is set to true. An unknown ID leaves both
        /// the database and the caller's model untouched.
        /// </summary>
        public async Task UpdateHotpSecret(VscWsCredentialsModel credentialsModel, byte[] hotpSecret, byte hotpCodeLength, uint maxCounts)
        {
            if (credentialsModel == null)
                throw new ArgumentNullException(nameof(credentialsModel));

            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var credentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);

                if (credentials != null)
                {
                    // Encrypt and convert to Base64
                    var encryptedSecret = CryptoHelper.Encrypt(hotpSecret);
                    // HotpSecret is a string column, so the encrypted bytes are kept as Base64.
                    // GetOfflinePasswordAsync reverses this with FromBase64String before
                    // decrypting.
                    credentials.HotpSecret = Convert.ToBase64String(encryptedSecret);

                    // Resetting the counter means a replaced secret starts a fresh sequence, with
                    // HotpMaxCounts new passwords available.
                    credentials.Counter = 0;
                    credentials.HotpMaxCounts = maxCounts;
                    credentials.OtpCodeLength = hotpCodeLength;
                    credentials.HasOfflinePassword = true;

                    await dbContext.SaveChangesAsync();

                    // Update model to reflect changes
                    credentialsModel.Counter = credentials.Counter;
                    // The caller's model is updated only after the save succeeds, so it never
                    // shows values that were not stored.
                    credentialsModel.HotpMaxCounts = credentials.HotpMaxCounts;
                    credentialsModel.OtpCodeLength = credentials.OtpCodeLength;
                    credentialsModel.HasOfflinePassword = true;

                    _logger.LogInformation($"Updated HOTP secret for VSC credentials (ID: {credentialsModel.Id})");
                }
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Clears the stored secret and the HasOfflinePassword flag, which disables
        /// GetOfflinePasswordAsync for this credential. Counter, HotpMaxCounts and OtpCodeLength
        /// keep their values. Nothing happens when no secret is stored.
        /// </summary>
        public async Task DeleteHotpSecret(VscWsCredentialsModel credentialsModel)
        {
            if (credentialsModel == null)
                throw new ArgumentNullException(nameof(credentialsModel));

            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var credentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);

                if (credentials != null && credentials.HotpSecret != null)
                {
                    credentials.HotpSecret = null;
                    credentials.HasOfflinePassword = false;


                    await dbContext.SaveChangesAsync();

                    // Update model
                    credentialsModel.HasOfflinePassword = false;

                    _logger.LogInformation($"Deleted HOTP secret for VSC credentials (ID: {credentialsModel.Id})");
                }
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Produces the next offline password and advances the stored counter by one. A credential
        /// without a HOTP secret, or one that is not found, gives an empty string.
        /// </summary>
        public async Task<string> GetOfflinePasswordAsync(VscWsCredentialsModel vscAuthCredentialsModel)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var credentials = await dbContext.VscWsCredentials.FindAsync(vscAuthCredentialsModel.Id);

                if (credentials != null && credentials.HotpSecret != null)
                {
                    // The limit is checked before generating. Example: with HotpMaxCounts 3,
                    // counters 0, 1 and 2 each produce a password, and the fourth call throws with
                    // Counter at 3. With HotpMaxCounts 0 the first call already throws.
                    if (credentials.Counter >= credentials.HotpMaxCounts)
                        throw new AllOfflinePasswordsIsUsedException();

                    // Convert from Base64 and decrypt hotp secret key
                    var encryptedSecretBytes = Convert.FromBase64String(credentials.HotpSecret);
                    var secret = CryptoHelper.Decrypt(encryptedSecretBytes);

                    // The password uses the counter value before it is incremented, so the first
                    // password after UpdateHotpSecret is generated with counter 0.
                    var offlinePassword = GetOfflinePassword(credentials.OfflineId, secret, credentials.OtpCodeLength, credentials.Counter);

                    // Incrementing and saving make sure each counter value is handed out once. The
                    // caller's model gets the new counter value.
                    credentials.Counter++;
                    vscAuthCredentialsModel.Counter = credentials.Counter;

                    await dbContext.SaveChangesAsync();

                    _logger.LogInformation($"Generated offline password for VSC credentials (ID: {vscAuthCredentialsModel.Id})");

                    return offlinePassword;
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Checks for duplicate credentials (same username/domain/serverUrl combo) 
        /// that are associated with the same workstation.
        /// </summary>
        public async Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                return await AreCredentialsUnique(username, domain, workstationId, serverUrl, dbContext);
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Credentials are only compared against those linked to the first workstation account with
        /// this WorkstationId. Credentials with the same login on other workstations do not count
        /// as duplicates.
        /// </summary>
        private async Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl, ApplicationContext dbContext)
        {
            // Find a workstation account for this workstation
            var workstation = await dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

            if (workstation == null)
            {
                return true; // No workstation account, no duplicates
            }

            // Check for VSC credentials with the same criteria
            var credIds = workstation.VscWsCredentialsIds;
            // A blank domain becomes null, matching what CreateAndSaveVscCredentialsAsync stores.
            // This lets an empty input match a stored null domain.
            var storedDomain = string.IsNullOrWhiteSpace(domain) ? null : domain;
            var exists = await dbContext.VscWsCredentials
               .Where(c =>
                   credIds.Contains(c.Id) &&
                   c.Login == username &&
                   c.Domain == storedDomain &&
                   c.ServerUrl == serverUrl)
               .AnyAsync();

            return !exists;
        }

        /// <summary>
        /// Checks for duplicate credentials (same username/serverUrl combo) 
        /// that are associated with the same workstation. Used only for EntraId accounts
        /// </summary>
        public async Task<bool> AreCredentialsUniqueEntraId(string username, string workstationId, string serverUrl)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                // Find a workstation account for this workstation
                var workstation = await dbContext.WorkstationAccounts
                    .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

                if (workstation == null)
                {
                    return true; // No workstation account, no duplicates
                }

                // Check for VSC credentials with the same criteria
                var credIds = workstation.VscWsCredentialsIds;
                var exists = await dbContext.VscWsCredentials
                    .Where(c =>
                        credIds.Contains(c.Id) &&
                        c.Login == username &&
                        c.ServerUrl == serverUrl)
                    .AnyAsync();

                return !exists;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Gets VSC credentials by username, domain, workstationId, and serverUrl.
        /// </summary>
        public async Task<VscWsCredentialsModel?> GetVscCredentials(string username, string domain, string workstationId, string serverUrl)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                // Find a workstation account for this workstation
                var workstation = await dbContext.WorkstationAccounts
                    .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

                if (workstation == null)
                {
                    return null;
                }

                var credIds = workstation.VscWsCredentialsIds;
                var storedDomain = string.IsNullOrWhiteSpace(domain) ? null : domain;
                var credential = await dbContext.VscWsCredentials
                    .FirstOrDefaultAsync(c =>
                        credIds.Contains(c.Id) &&
                        c.Login == username &&
                        c.Domain == storedDomain &&
                        c.ServerUrl == serverUrl);

                if (credential != null)
                {
                    // Unlike GetAllVscCredentialsAsync and GetCredentialsByIdAsync, this mapping
                    // turns a null Domain and FullDomain into empty strings.
                    return new VscWsCredentialsModel
                    {
                        Id = credential.Id,
                        UserName = credential.Login,
                        VscName = credential.VscName,
                        Domain = credential.Domain ?? string.Empty,
                        FullDomain = credential.FullDomain ?? string.Empty,
                        CreatedDateTime = credential.CreatedDateTime,
                        LastLogonTime = credential.LastLogonTime ?? DateTime.MinValue,
                        LastModifiedPasswordDateTime = credential.CreatedDateTime, // Initialize to creation time
                        OfflineId = credential.OfflineId,
                        Counter = credential.Counter,
                        HotpMaxCounts = credential.HotpMaxCounts,
                        OtpCodeLength = credential.OtpCodeLength,
                        HasOfflinePassword = credential.HasOfflinePassword,
                        ServerUrl = credential.ServerUrl,
                        IsCloudServer = credential.IsCloudServer,
                        V3SSOAccountId = credential.V3SSOAccountId,
                        V4SSOAccountId = credential.V4SSOAccountId
                    };
                }

                return null;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Gets VSC credentials by their Id or null.
        /// </summary>
        public async Task<VscWsCredentialsModel?> GetCredentialsByIdAsync(string id)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                var credential = await dbContext.VscWsCredentials.FindAsync(id);

                if (credential != null)
                {
                    return new VscWsCredentialsModel
                    {
                        Id = credential.Id,
                        VscName = credential.VscName,
                        UserName = credential.Login,
                        Domain = credential.Domain,
                        FullDomain = credential.FullDomain,
                        OfflineId = credential.OfflineId,
                        ServerUrl = credential.ServerUrl,
                        IsCloudServer = credential.IsCloudServer,
                        V3SSOAccountId = credential.V3SSOAccountId,
                        V4SSOAccountId = credential.V4SSOAccountId,
                        CreatedDateTime = credential.CreatedDateTime,
                        OtpCodeLength = credential.OtpCodeLength,
                        HotpMaxCounts = credential.HotpMaxCounts,
                        Counter = credential.Counter,
                        HasOfflinePassword = credential.HasOfflinePassword,
                        LastLogonTime = credential.LastLogonTime ?? DateTime.MinValue
                    };
                }

                return null;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Returns Assigned Workstation Id for given Vsc credentials Id or empty string
        /// </summary>
        public async Task<string> GetAssignedToWorkstationId(string id)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            try
            {
                // Load all workstations and find the one containing this credential ID
                var workstations = await dbContext.WorkstationAccounts.ToListAsync();

                foreach (var workstation in workstations)
                {
                    if (workstation.VscWsCredentialsIds.Contains(id))
                    {
                        return workstation.Id;
                    }
                }

                return string.Empty;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Builds the offline password as an optional offlineId prefix, then the HOTP code for this
        /// counter, then the value HotpCounterConverter derives from that code and counter.
        /// Example: offlineId 'B' gives "B" followed by the code and that derived part. With
        /// offlineId 'A' the password starts directly with the code.
        /// </summary>
        private string GetOfflinePassword(char offlineId, byte[] hotpSecret, byte otpCodeLength, uint counter)
        {
            // The secret passed in here is the decrypted one, and the code length is the stored
            // OtpCodeLength.
            var hotp = new Hotp(hotpSecret, otpCodeLength);
            var generatedCode = hotp.GenerateCode(counter);
            var counterCode = HotpCounterConverter.HideCounter(generatedCode, counter);

            var offlinePassword = new StringBuilder();

            // An offlineId of 'A' adds no prefix character, while any other value is written as
            // the first character.
            if (offlineId != 'A')
                offlinePassword.Append(offlineId);

            offlinePassword.Append(generatedCode);
            offlinePassword.Append(counterCode);

            return offlinePassword.ToString();
        }
    }
}
