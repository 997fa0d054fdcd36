/*
 * Keeps FIDO2 authenticator credentials in the application database and moves older file-stored
 * credentials into it. Every database method opens and disposes its own context from the factory,
 * so no tracked entities are carried from one call to the next. Save updates a row whose Id
 * already exists and otherwise inserts one under a new GUID. DeleteWithCleanupAsync deletes a row,
 * then clears what depends on it: matching workstation credentials, the SignalR connection, the
 * auth token and, in the background, the session lifetime. MigrateToDatabaseAsync reads a cached
 * index list and each listed credential file, encrypts the fields and upserts the rows, commits
 * them, then removes the files.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using CyneZa.Modules.UserProfiles;
using CyneZa.Security;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts.Services
{
    public class AuthenticatorFido2CredentialsService : IAuthenticatorFido2CredentialsService
    {
        /// <summary>
        /// Repository key of the index file that lists credential ids; MigrateToDatabaseAsync reads
        /// this entry and removes it once the database changes are saved.
        /// </summary>
        private const string CREDENTIALS_INFO_FILE_NAME = "Credentials";
        private readonly ISecureFileManager<Fido2Credential> _fido2CredentialsRepository;
        private readonly ISecureFileManager<List<SSOAccountInfo>> _ssoAccountsInfoRepository;
        private readonly ILogger<AuthenticatorFido2CredentialsService> _logger;
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        /// <summary>
        /// Used to resolve the workstation, SignalR and user profile services at call time inside
        /// DeleteWithCleanupAsync, rather than taking them in the constructor.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Static, so every instance shares one cached index list; GetFido2CredentialInfoList fills
        /// it on first use and replaces a null result with an empty list.
        /// </summary>
        private static List<SSOAccountInfo> _ssoAccountsInfoList;

        public AuthenticatorFido2CredentialsService(ISecureFileManager<Fido2Credential> fido2CredentialsRepository, ISecureFileManager<List<SSOAccountInfo>> ssoAccountsInfoRepository, IDbContextFactory<ApplicationContext> dbContextFactory, IServiceProvider serviceProvider, ILogger<AuthenticatorFido2CredentialsService> logger)
        {
            _fido2CredentialsRepository = fido2CredentialsRepository;
            _ssoAccountsInfoRepository = ssoAccountsInfoRepository;
            _dbContextFactory = dbContextFactory;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        /// <summary>
        /// Upsert: an Id that is set and found updates that row; an empty Id, or one with no
        /// matching row, falls through to an insert under a freshly generated id, so a caller's
        /// unknown Id is not kept.
        /// </summary>
        public async Task Save(AuthenticatorFido2Credential authenticatorFido2Credential)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            if (!string.IsNullOrEmpty(authenticatorFido2Credential.Id))
            {
                var existingCredential = await dbContext.Fido2Credentials.FindAsync(authenticatorFido2Credential.Id);
                if (existingCredential is not null)
                {
                    // Values are stored exactly as given and this method encrypts nothing;
                    // CryptoHelper runs only in CreateAuthenticatorFido2Credentials and
                    // MigrateToDatabaseAsync. CreatedAt, LastLogonDateTime and IsActive are left
                    // unchanged.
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

            // A GUID in its default hyphenated form, for example
            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301.
            var credentialId = Guid.NewGuid().ToString();
            await Save(authenticatorFido2Credential, credentialId);
        }

        /// <summary>
        /// A missing id is ignored and nothing is saved; the stamp uses local time from
        /// DateTime.Now.
        /// </summary>
        public async Task UpdateLastLogonDateTime(string id)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var credential = await dbContext.Fido2Credentials.FindAsync(id);
            if (credential is not null)
            {
                credential.LastLogonDateTime = DateTime.Now;
                await dbContext.SaveChangesAsync();
                _logger.LogInformation("Successfully updated LastLogonDateTime");
            }
        }

        /// <summary>
        /// Overwrites the passed object's Id, so the caller sees the id it was stored under. An id
        /// that is already in the table makes SaveChangesAsync fail, and the exception reaches the
        /// caller.
        /// </summary>
        public async Task Save(AuthenticatorFido2Credential authenticatorFido2Credentials, string accountId)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            authenticatorFido2Credentials.Id = accountId;
            await dbContext.Fido2Credentials.AddAsync(authenticatorFido2Credentials);
            await dbContext.SaveChangesAsync();
            _logger.LogInformation("Successfully saved new credential");
        }

        /// <summary>
        /// Loads the whole table and applies the filter in memory, because a Func delegate is not
        /// translated into SQL; a null filter returns every row.
        /// </summary>
        public async Task<List<AuthenticatorFido2Credential>> GetFido2Credentials(Func<AuthenticatorFido2Credential, bool> filter = null)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var credentials = await dbContext.Fido2Credentials.ToListAsync();
            if (credentials != null && filter != null)
                credentials = credentials.Where(filter).ToList();
            return credentials;
        }

        /// <summary>
        /// Any failure is logged and turned into null, so callers cannot tell a missing row from a
        /// failed read.
        /// </summary>
        public async Task<AuthenticatorFido2Credential> GetFido2Credential(string id)
        {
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

        public async Task<bool> IsFido2AccountActiveAsync(string accountId)
        {
            // Both a missing row and a failed read count as inactive here.
            var credential = await GetFido2Credential(accountId);
            if (credential is null)
                return false;
            return credential.IsActive;
        }

        /// <summary>
        /// Reads one credential from the file store for migration; only an IOException becomes
        /// null, and any other exception propagates out of MigrateToDatabaseAsync.
        /// </summary>
        private Fido2Credential GetFido2CredentialFromFile(string id)
        {
            try
            {
                var fido2Credential = _fido2CredentialsRepository.Read(id);
                return fido2Credential;
            }
            catch (IOException ex)
            {
                _logger.LogError(ex, "IOException when reading credential data");
                return null;
            }
        }

        /// <summary>
        /// Deleting an id with no row does nothing; database errors are logged and rethrown.
        /// </summary>
        public async Task Delete(string id)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var credential = await dbContext.Fido2Credentials.FindAsync(id);

                if (credential is not null)
                {
                    dbContext.Fido2Credentials.Remove(credential);
                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation("Successfully deleted credential");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when deleting credential data");
                throw;
            }
        }

        /// <summary>
        /// Enhanced delete method that also removes associated workstation credentials and handles cleanup
        /// </summary>
        /// <param name="id">The FIDO2 credential ID</param>
        /// <param name="serverNameOrAddress">The server name or address for SignalR cleanup</param>
        public async Task DeleteWithCleanupAsync(string id, string serverNameOrAddress)
        {
            try
            {
                // First, delete the FIDO2 credential itself
                await Delete(id);

                // By this point the row is already committed as deleted, so an exception from any
                // later step leaves it deleted, skips the remaining cleanup and is rethrown by the
                // outer catch.
                var workstationAccountsService = _serviceProvider.GetRequiredService<IWorkstationAccountsService>();
                var vscCredentialsService = _serviceProvider.GetRequiredService<IVscWsCredentialsService>();
                var passwordBasedAccountsService = _serviceProvider.GetRequiredService<IPasswordBasedWsCredentialsService>();

                // Get all workstation accounts to find credentials assigned to this FIDO2 credential
                var allWorkstationAccounts = await workstationAccountsService.GetAllWorkstationAccounts();

                // Find and delete assigned workstation credentials
                foreach (var workstation in allWorkstationAccounts)
                {
                    foreach (var credential in workstation.AssignedCredentials)
                    {
                        // ServerAccountId links a workstation credential to the FIDO2 credential
                        // id; a match that is neither a VSC nor a password-based model is left in
                        // place.
                        if (credential.ServerAccountId == id)
                        {
                            if (credential is VscWsCredentialsModel vscCredential)
                            {
                                await vscCredentialsService.DeleteVscCredentialsAsync(vscCredential);
                                _logger.LogInformation("Deleted VSC workstation credentials for FIDO2 credential {Id}", id);
                            }
                            else if (credential is PasswordBasedWsCredentialsModel passwordCredential)
                            {
                                await passwordBasedAccountsService.DeleteAccountAsync(passwordCredential);
                                _logger.LogInformation("Deleted password-based workstation credentials for FIDO2 credential {Id}", id);
                            }
                        }
                    }
                }

                var signalRService = _serviceProvider.GetRequiredService<ISignalRConnectionService>();
                // Stops the connection keyed by the caller's server name together with this
                // credential id.
                await signalRService.StopSignalRConnection(serverNameOrAddress, id);

                // Clean up authentication token for this server
                CloudServerAuthTokenHelper.RemoveToken(id);

                // Trigger session lifetime recalculation in background to avoid blocking
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // This runs in a Task that is never awaited, so the success log below and
                        // the method's return can come before the recalculation finishes; its
                        // errors are only logged and never reach the caller.
                        var userProfileService = _serviceProvider.GetRequiredService<IUserProfileService>();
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
        /// Loads every row before removing it; an empty table still saves successfully and logs
        /// success.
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
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when deleting all credentials");
                throw;
            }
        }

        /// <summary>
        /// Returns the cached index list, reading it from file only when the cache is null. A null
        /// read or an IOException yields an empty list, so migration then handles zero items; other
        /// exception types propagate.
        /// </summary>
        private List<SSOAccountInfo> GetFido2CredentialInfoList()
        {
            try
            {
                if (_ssoAccountsInfoList is null)
                {
                    _ssoAccountsInfoList = _ssoAccountsInfoRepository.Read(CREDENTIALS_INFO_FILE_NAME);

                    if (_ssoAccountsInfoList is null)
                        _ssoAccountsInfoList = new List<SSOAccountInfo>();
                }

                return _ssoAccountsInfoList;
            }
            catch (IOException ex)
            {
                // Logged at information level, because a missing index file just means there is
                // nothing to migrate.
                _logger.LogInformation("IOException when reading list of credentials: " + ex.Message);
                if (_ssoAccountsInfoList is null)
                    _ssoAccountsInfoList = new List<SSOAccountInfo>();
                return _ssoAccountsInfoList;
            }
        }

        /// <summary>
        /// Counts inserts and updates alike. Example: the index lists three ids, one file reads as
        /// null, one id already has a row and one is new, so one row is updated, one inserted, and
        /// the result is 2.
        /// </summary>
        public async Task<int> MigrateToDatabaseAsync()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var credentialInfos = GetFido2CredentialInfoList() ?? new List<SSOAccountInfo>();

            int migratedCount = 0;
            foreach (var info in credentialInfos)
            {
                var credential = GetFido2CredentialFromFile(info.Id);
                if (credential is not null)
                {
                    // Checking for an existing row lets a repeated or interrupted migration
                    // overwrite rows instead of inserting duplicate keys.
                    var existing = await dbContext.Fido2Credentials.FindAsync(credential.Id);
                    if (existing is null)
                    {
                        // Goes through the same CryptoHelper encryption as
                        // CreateAuthenticatorFido2Credentials, so migrated rows and newly created
                        // rows are stored alike; RpId and DisplayName are kept as read.
                        var newCredential = new AuthenticatorFido2Credential
                        {
                            Id = credential.Id,
                            CredentialId = CryptoHelper.EncryptString(credential.CredentialId),
                            RpId = credential.RpId,
                            ServiceName = CryptoHelper.EncryptString(credential.ServiceName),
                            UserHandle = CryptoHelper.EncryptByteArray(credential.UserHandle),
                            DisplayName = credential.DisplayName,
                            Counter = CryptoHelper.EncryptUint(credential.Counter),
                            Keys = CryptoHelper.EncryptByteArray(credential.Keys),
                            CreatedAt = info.CreatedDateTime,
                            LastLogonDateTime = info.LastLogonDateTime
                        };
                        await dbContext.Fido2Credentials.AddAsync(newCredential);
                        migratedCount++;
                    }
                    else
                    {
                        existing.CredentialId = CryptoHelper.EncryptString(credential.CredentialId);
                        existing.RpId = credential.RpId;
                        existing.ServiceName = CryptoHelper.EncryptString(credential.ServiceName);
                        existing.UserHandle = CryptoHelper.EncryptByteArray(credential.UserHandle);
                        existing.DisplayName = credential.DisplayName;
                        existing.Counter = CryptoHelper.EncryptUint(credential.Counter);
                        existing.Keys = CryptoHelper.EncryptByteArray(credential.Keys);
                        // The timestamps in the index file replace whatever the existing row held.
                        existing.CreatedAt = info.CreatedDateTime;
                        existing.LastLogonDateTime = info.LastLogonDateTime;
                        migratedCount++;
                    }
                }
            }

            // A single SaveChangesAsync commits every insert and update together. If it throws,
            // the file deletions below never run and the files stay available for another attempt.
            await dbContext.SaveChangesAsync();
            
            // Clear files after successful migration
            foreach (var info in credentialInfos)
                _fido2CredentialsRepository.Remove(info.Id);
            // The per-credential files are removed first, including ids whose file read returned
            // null, and the index entry after them.
            _ssoAccountsInfoRepository.Remove(CREDENTIALS_INFO_FILE_NAME);
            
            // The count covers rows written to the database, not files removed.
            _logger.LogInformation("FIDO2 migration completed. Migrated {Count} item(s).", migratedCount);
            return migratedCount;
        }

        /// <summary>
        /// Builds a new entity with CredentialId, ServiceName, UserHandle, Counter and Keys
        /// encrypted, RpId and DisplayName in plain form, and CreatedAt in UTC. Id is not assigned
        /// here; when it is empty, Save(credential) inserts the entity under a new GUID.
        /// </summary>
        public static AuthenticatorFido2Credential CreateAuthenticatorFido2Credentials(
            string credentialId,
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
