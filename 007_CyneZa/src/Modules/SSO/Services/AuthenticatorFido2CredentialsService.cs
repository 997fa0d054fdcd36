/*
 * Keeps FIDO2 authenticator credentials in the application database and moves older file-stored
 * credentials into it. Every method opens its own short-lived DbContext from the factory, so an
 * entity returned by one call is detached when another call saves it. The static factory and the
 * migration encrypt sensitive fields with CryptoHelper, while Save and the update paths copy
 * values as given. Inserting, deleting at least one row, or migrating at least one item raises
 * SSOAccountsVisibilityNotifier; updates do not. DeleteWithCleanupAsync and
 * HandleV4ServerRollbackAsync resolve other services from the provider at call time to remove the
 * workstation links, connection and token tied to a credential.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Security;
using CyneZa.Utils;
using CyneZa.Communication;

namespace CyneZa.Modules.SSO.Services
{
    public class AuthenticatorFido2CredentialsService : IAuthenticatorFido2CredentialsService
    {
        /// <summary>
        /// Key of the legacy file holding the SSOAccountInfo list. It is read once into the static
        /// cache and removed after migration.
        /// </summary>
        const string CREDENTIALS_INFO_FILE_NAME = "Credentials";
        /// <summary>
        /// Legacy per-credential file store, keyed by account id and read only by the migration
        /// path.
        /// </summary>
        private readonly ISecureFileManager<Fido2Credential> _fido2CredentialsRepository;
        private readonly ISecureFileManager<List<SSOAccountInfo>> _ssoAccountsInfoRepository;
        private readonly ILogger<AuthenticatorFido2CredentialsService> _logger;
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly IServiceProvider _serviceProvider;
        private readonly IWebApiClient _webApiClient;

        /// <summary>
        /// Static cache of the legacy account list, shared by all instances. Null means it has not
        /// been read yet; after migration it is an empty list, so the file is not read again.
        /// </summary>
        static List<SSOAccountInfo> _ssoAccountsInfoList;

        public AuthenticatorFido2CredentialsService(
            ISecureFileManager<Fido2Credential> fido2CredentialsRepository,
            ISecureFileManager<List<SSOAccountInfo>> ssoAccountsInfoRepository,
            IDbContextFactory<ApplicationContext> dbContextFactory,
            IServiceProvider serviceProvider,
            IWebApiClient webApiClient,
            ILogger<AuthenticatorFido2CredentialsService> logger)
        {
            _fido2CredentialsRepository = fido2CredentialsRepository;
            _ssoAccountsInfoRepository = ssoAccountsInfoRepository;
            _dbContextFactory = dbContextFactory;
            _serviceProvider = serviceProvider;
            _webApiClient = webApiClient;
            _logger = logger;
        }

        /// <summary>
        /// Upserts by Id. An existing row has its fields overwritten with the given values, with no
        /// encryption here and no notification. An empty Id, or an Id with no row, leads to an
        /// insert.
        /// </summary>
        public async Task Save(AuthenticatorFido2Credential authenticatorFido2Credential)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            if (!string.IsNullOrEmpty(authenticatorFido2Credential.Id))
            {
                var existingCredential = await dbContext.Fido2Credentials.FindAsync(authenticatorFido2Credential.Id);
                if (existingCredential != null)
                {
                    existingCredential.CredentialId = authenticatorFido2Credential.CredentialId;
                    existingCredential.RpId = authenticatorFido2Credential.RpId;
                    existingCredential.ServiceName = authenticatorFido2Credential.ServiceName;
                    existingCredential.UserHandle = authenticatorFido2Credential.UserHandle;
                    existingCredential.DisplayName = authenticatorFido2Credential.DisplayName;
                    existingCredential.Counter = authenticatorFido2Credential.Counter;
                    existingCredential.Keys = authenticatorFido2Credential.Keys;

                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation("Successfully updated credential");
                    return;
                }
            }

            // Any supplied Id is discarded. Example: Id "abc" with no matching row is stored under
            // a new GUID, not under "abc".
            var id = Guid.NewGuid().ToString();
            await Save(authenticatorFido2Credential, id);
        }

        public async Task UpdateLastLogonDateTime(string id)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // A missing id is ignored silently. The timestamp written is local clock time from
            // DateTime.Now.
            var existingCredential = await dbContext.Fido2Credentials.FindAsync(id);
            if (existingCredential != null)
            {
                existingCredential.LastLogonDateTime = DateTime.Now;
                await dbContext.SaveChangesAsync();
                _logger.LogInformation("Successfully updated LastLogonDateTime");
            }
        }

        /// <summary>
        /// Always inserts, with no existence check, so the caller must pass an id that has no row
        /// yet. A duplicate key makes the save throw before the notifier runs.
        /// </summary>
        public async Task Save(AuthenticatorFido2Credential authenticatorFido2Credentials, string accountId)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Overwrites the Id on the passed object, so the caller's instance carries the stored
            // id afterwards.
            authenticatorFido2Credentials.Id = accountId;
            await dbContext.Fido2Credentials.AddAsync(authenticatorFido2Credentials);
            await dbContext.SaveChangesAsync();
            _logger.LogInformation("Successfully saved new credential");
            Messages.SSOAccountsVisibilityNotifier.Notify();
        }

        public async Task<List<AuthenticatorFido2Credential>> GetFido2Credentials(Func<AuthenticatorFido2Credential, bool> filter = null)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Loads every row untracked and applies the filter in memory, since it is a delegate
            // rather than an expression. A null filter returns all rows.
            var credentials = await dbContext.Fido2Credentials.AsNoTracking().ToListAsync();
            if (credentials != null && filter != null)
                credentials = credentials.Where(filter).ToList();

            return credentials;
        }

        public async Task<AuthenticatorFido2Credential> GetFido2Credential(string id)
        {
            // Any failure, not just a missing row, is logged and reported as null, so callers
            // cannot tell "not found" from a database error. The returned entity is detached
            // because its context is disposed on return.
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var credential = await dbContext.Fido2Credentials.FindAsync(id);

                return credential;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when reading credential from database");
                return null;
            }
        }

        /// <summary>
        /// Returns false both when the credential is missing and when reading it failed.
        /// </summary>
        public async Task<bool> IsFido2AccountActiveAsync(string accountId)
        {
            var credential = await GetFido2Credential(accountId);
            if (credential == null)
            {
                return false;
            }

            return credential.IsActive;
        }

        /// <summary>
        /// Returns false without a network call for an empty id, a missing credential or a blank
        /// RpId. Otherwise the RpId is turned into a URL with UriUtils and probed through the web
        /// API client, passing cancellationToken along.
        /// </summary>
        public async Task<bool> IsServerReachableForV4AccountAsync(string fido2CredentialId, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(fido2CredentialId))
            {
                return false;
            }

            var credential = await GetFido2Credential(fido2CredentialId);
            if (credential == null || string.IsNullOrWhiteSpace(credential.RpId))
            {
                return false;
            }

            var serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);
            var isReachable = await _webApiClient.IsServerReachableAsync(serverUrl, cancellationToken);
            return isReachable;
        }

        /// <summary>
        /// Only IOException becomes null. Any other exception from the file store propagates, and
        /// during migration it ends the run before anything is saved or the legacy file is removed.
        /// </summary>
        private Fido2Credential GetFido2CredentialFromFile(string id)
        {
            try
            {
                return _fido2CredentialsRepository.Read(id);
            }
            catch (IOException ex)
            {
                _logger.LogError(ex, "IOException when reading credential data");
                return null;
            }
        }

        /// <summary>
        /// A missing id is a no-op with no notification. Database errors are logged and rethrown.
        /// </summary>
        public async Task Delete(string id)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                var existingCredential = await dbContext.Fido2Credentials.FindAsync(id);
                if (existingCredential != null)
                {
                    dbContext.Fido2Credentials.Remove(existingCredential);
                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation("Successfully deleted credential");
                    Messages.SSOAccountsVisibilityNotifier.Notify();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when deleting credential data");
                throw;
            }
        }

        /// <summary>
        /// The order is: the database row, then linked workstation credentials, the SignalR
        /// connection, the cached cloud token, and finally a background session-lifetime
        /// recalculation. A failure before the background step is logged and rethrown, leaving the
        /// later steps undone.
        /// </summary>
        public async Task DeleteWithCleanupAsync(string id, string serverNameOrAddress)
        {
            try
            {
                await Delete(id);

                var workstationAccountsService = _serviceProvider.GetRequiredService<IWorkstationAccountsService>();
                var vscCredentialsService = _serviceProvider.GetRequiredService<IVscWsCredentialsService>();
                var passwordBasedAccountsService = _serviceProvider.GetRequiredService<IPasswordBasedWsCredentialsService>();

                var credentialsList = await workstationAccountsService.GetAllCredentials();
                // ToList fixes the set of matches before any deletion runs. A match that also has
                // a V3SSOAccountId survives with only its v4 link cleared. A match without one is
                // deleted by the VSC or password-based service according to its runtime type, and
                // any other type is left as is.
                foreach (var credentials in credentialsList.Where(c => c.V4SSOAccountId == id).ToList())
                {
                    if (!string.IsNullOrEmpty(credentials.V3SSOAccountId))
                    {
                        await workstationAccountsService.ClearSSOAccountLinkAsync(credentials.Id, credentials.IsPasswordBased, false);
                        _logger.LogInformation("Cleared v4 link from dual-linked credential {CredId} for FIDO2 credential {Id}",
                            credentials.Id, id);
                    }
                    else if (credentials is CyneZa.Models.Workstations.VscWsCredentialsModel vscCredentials)
                    {
                        await vscCredentialsService.DeleteVscCredentialsAsync(vscCredentials);
                        _logger.LogInformation("Deleted VSC credential {CredId} linked to FIDO2 credential {Id}",
                            credentials.Id, id);
                    }
                    else if (credentials is CyneZa.Models.Workstations.PasswordBasedWsCredentialsModel pbCredentials)
                    {
                        await passwordBasedAccountsService.DeleteAccountAsync(pbCredentials);
                        _logger.LogInformation("Deleted password-based credential {CredId} linked to FIDO2 credential {Id}",
                            credentials.Id, id);
                    }
                }

                var signalrService = _serviceProvider.GetRequiredService<ISignalRConnectionService>();
                await signalrService.StopSignalRConnection(serverNameOrAddress, id);

                CloudServerAuthTokenHelper.RemoveToken(id);

                // Fire-and-forget: nothing awaits this task. Its errors are therefore caught and
                // logged inside it and never reach the caller, and the success log below can run
                // before the recalculation finishes.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var userProfileService = _serviceProvider.GetRequiredService<Modules.UserProfiles.IUserProfileService>();
                        await userProfileService.RecalculateEffectiveSessionLifetimeAsync();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error recalculating effective session lifetime after credential deletion");
                    }
                });

                _logger.LogInformation("Successfully deleted credential with complete cleanup");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when deleting credential with cleanup");
                throw;
            }
        }

        /// <summary>
        /// Does nothing unless the v3 account exists and IsMigratedToV4 is set. Errors are logged
        /// and swallowed, unlike in DeleteWithCleanupAsync.
        /// </summary>
        public async Task HandleV4ServerRollbackAsync(string v3AccountId, string serverUrl)
        {
            try
            {
                var valvavanSSOService = _serviceProvider.GetRequiredService<IValvavanSSOAccountService>();
                var v3Account = await valvavanSSOService.GetById(v3AccountId);

                if (v3Account == null || !v3Account.IsMigratedToV4)
                    return;

                var workstationAccountsService = _serviceProvider.GetRequiredService<IWorkstationAccountsService>();
                var credentialsList = await workstationAccountsService.GetAllCredentials();

                // Only the first workstation credential linked to both this v3 account and some v4
                // account is used. Because that credential has a V3SSOAccountId,
                // DeleteWithCleanupAsync clears its v4 link rather than deleting it.
                var v4AccountId = credentialsList
                    .Where(c => c.V3SSOAccountId == v3AccountId && !string.IsNullOrEmpty(c.V4SSOAccountId))
                    .Select(c => c.V4SSOAccountId)
                    .FirstOrDefault();

                if (!string.IsNullOrEmpty(v4AccountId))
                {
                    await DeleteWithCleanupAsync(v4AccountId, serverUrl);
                    _logger.LogInformation("Deleted v4 credential {V4Id} due to server rollback (v3 account {V3Id})",
                        v4AccountId, v3AccountId);
                }

                // Runs whether or not a v4 id was found. An exception from the deletion above
                // skips it.
                await valvavanSSOService.ResetV4MigrationAsync(v3AccountId);

                _logger.LogInformation("Server v4→v3 rollback handled for v3 account {V3Id}", v3AccountId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling v4 server rollback for v3 account {V3Id}", v3AccountId);
            }
        }

        /// <summary>
        /// Removes every row in one save, and errors are logged and swallowed. The notifier fires
        /// only if at least one row existed.
        /// </summary>
        public async Task DeleteAll()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                var credentials = await dbContext.Fido2Credentials.ToListAsync();
                dbContext.Fido2Credentials.RemoveRange(credentials);
                await dbContext.SaveChangesAsync();
                _logger.LogInformation("Successfully deleted all credentials");

                if (credentials.Count > 0)
                    Messages.SSOAccountsVisibilityNotifier.Notify();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when deleting all credentials");
            }
        }

        /// <summary>
        /// Reads the legacy list lazily, once. A null read or an IOException yields an empty list
        /// that is cached too, so the file is not retried. Other exceptions propagate uncached.
        /// </summary>
        List<SSOAccountInfo> GetFido2CredentialInfoList()
        {
            try
            {
                if (_ssoAccountsInfoList == null)
                {
                    _ssoAccountsInfoList = _ssoAccountsInfoRepository.Read(CREDENTIALS_INFO_FILE_NAME) ?? new List<SSOAccountInfo>();
                }
                return _ssoAccountsInfoList;
            }
            catch (IOException ex)
            {
                _logger.LogInformation("IOException when reading list of credentials: " + ex.Message);

                if (_ssoAccountsInfoList == null)
                {
                    _ssoAccountsInfoList = new List<SSOAccountInfo>();
                }
                return _ssoAccountsInfoList;
            }
        }

        /// <summary>
        /// Copies each legacy credential named in the account list into the database, encrypting
        /// the sensitive fields and taking CreatedAt and LastLogonDateTime from the list entry.
        /// Existing rows are overwritten, and both inserts and overwrites are counted. All changes
        /// go in one SaveChangesAsync. Only after it succeeds is the list file removed and the
        /// cache set to an empty list, so later runs in this process migrate nothing and return 0.
        /// </summary>
        public async Task<int> MigrateToDatabaseAsync()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var ssoAccounts = GetFido2CredentialInfoList() ?? new List<SSOAccountInfo>();
            int migratedCount = 0;

            foreach (var ssoAccountInfo in ssoAccounts)
            {
                // A credential file that reads as null, including one whose read raised
                // IOException, is skipped and not counted.
                var credential = GetFido2CredentialFromFile(ssoAccountInfo.Id);
                if (credential != null)
                {
                    // Looks up by the Id stored in the file, not the list entry's Id. FindAsync
                    // also sees entities added earlier in this loop, so a duplicated list entry
                    // goes to the update branch: two entries for one credential give one row and a
                    // count of 2.
                    var existingDbCredential = await dbContext.Fido2Credentials.FindAsync(credential.Id);
                    if (existingDbCredential == null)
                    {
                        var newDbCredential = new AuthenticatorFido2Credential
                        {
                            Id = credential.Id,
                            CredentialId = CryptoHelper.EncryptString(credential.CredentialId),
                            RpId = credential.RpId,
                            ServiceName = CryptoHelper.EncryptString(credential.ServiceName),
                            UserHandle = CryptoHelper.EncryptByteArray(credential.UserHandle),
                            DisplayName = credential.DisplayName,
                            Counter = CryptoHelper.EncryptUint(credential.Counter),
                            Keys = CryptoHelper.EncryptByteArray(credential.Keys),
                            CreatedAt = ssoAccountInfo.CreatedDateTime,
                            LastLogonDateTime = ssoAccountInfo.LastLogonDateTime
                        };
                        await dbContext.Fido2Credentials.AddAsync(newDbCredential);
                        migratedCount++;
                    }
                    else
                    {
                        existingDbCredential.CredentialId = CryptoHelper.EncryptString(credential.CredentialId);
                        existingDbCredential.RpId = credential.RpId;
                        existingDbCredential.ServiceName = CryptoHelper.EncryptString(credential.ServiceName);
                        existingDbCredential.UserHandle = CryptoHelper.EncryptByteArray(credential.UserHandle);
                        existingDbCredential.DisplayName = credential.DisplayName;
                        existingDbCredential.Counter = CryptoHelper.EncryptUint(credential.Counter);
                        existingDbCredential.Keys = CryptoHelper.EncryptByteArray(credential.Keys);
                        existingDbCredential.CreatedAt = ssoAccountInfo.CreatedDateTime;
                        existingDbCredential.LastLogonDateTime = ssoAccountInfo.LastLogonDateTime;
                        migratedCount++;
                    }
                }
            }

            await dbContext.SaveChangesAsync();

            _ssoAccountsInfoRepository.Remove(CREDENTIALS_INFO_FILE_NAME);
            _ssoAccountsInfoList = new List<SSOAccountInfo>();

            _logger.LogInformation("FIDO2 migration completed. Migrated {Count} item(s).", migratedCount);

            if (migratedCount > 0)
                Messages.SSOAccountsVisibilityNotifier.Notify();

            return migratedCount;
        }

        /// <summary>
        /// Encrypts CredentialId, ServiceName, UserHandle, Counter and Keys, and leaves RpId and
        /// DisplayName in plain text, with CreatedAt in UTC. Id is not assigned here, so
        /// Save(credential) inserts the result under a new GUID when its Id is empty.
        /// </summary>
        public static AuthenticatorFido2Credential CreateAuthenticatorFido2Credentials(string credentialId,
                                                                                  string rpId,
                                                                                  string serviceName,
                                                                                  byte[] userHandle,
                                                                                  string displayName,
                                                                                  uint counter,
                                                                                  byte[] keys)
        {
            return new AuthenticatorFido2Credential
            {
                CredentialId = CryptoHelper.EncryptString(credentialId),
                RpId = rpId,
                ServiceName = CryptoHelper.EncryptString(serviceName),
                UserHandle = CryptoHelper.EncryptByteArray(userHandle),
                DisplayName = displayName,
                Counter = CryptoHelper.EncryptUint(counter),
                Keys = CryptoHelper.EncryptByteArray(keys),
                CreatedAt = DateTime.UtcNow
            };
        }
    }
}
