/*
 * Erases every place the application keeps data: hardware master keys, the database, legacy file
 * stores, per-credential server keys, the wrap entry, preferences and secure storage. The public
 * entry point moves the work onto a thread-pool task. That task then runs the steps in a fixed
 * order inside one ended data session. Ids of Fido2 credentials are read and counts are logged
 * before the database is dropped, because both are gone afterwards. Most steps trap and log their
 * own failures so later steps still run, while an unwrapped failure stops the rest and is only
 * logged.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Interfaces.Services;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Utils;
using CyneZa.Infrastructure.Entities;
using OtpEntry = CyneZa.DAL.Entities.OtpEntry;
using ValvavanSSOAccount = CyneZa.DAL.Entities.ValvavanSSOAccount;
using CyneZa.MasterKey;
using CyneZa.Modules.SSO.Services;
using CyneZa.Sessions;
using CyneZa.Auth;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services
{
    /// <summary>
    /// Holds no state of its own beyond injected collaborators, so each call to WipeAllData repeats
    /// the whole sequence from scratch.
    /// </summary>
    public class WipeDataService : IWipeDataService
    {
        /// <summary>
        /// A factory rather than a single context, so a second, fresh context can be created after
        /// the first one's database has been deleted.
        /// </summary>
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        /// <summary>
        /// Its EndAsync result scopes the entire wipe; see WipeAllDataAsync.
        /// </summary>
        private readonly DataSessions _dataSessions;
        private readonly AuthTokenRegistry _authTokenRegistry;
        private readonly RSAKeysHelper _rsaKeysHelper;
        private readonly IFileManager<Account> _accountFileManager;
        private readonly IFileManager<VscAuthCredentials> _vscFileManager;
        private readonly IFileManager<OtpEntry> _otpEntryFileManager;
        private readonly IFileManager<ValvavanSSOAccount> _valvavanSSOAccountFileManager;
        /// <summary>
        /// These two stores use the secure file manager interface, but RemoveLegacyFileStores
        /// treats them like the plain ones through their RemoveAll methods.
        /// </summary>
        private readonly ISecureFileManager<Fido2Credential> _fido2CredentialFileManager;
        private readonly ISecureFileManager<List<SSOAccountInfo>> _ssoAccountsInfoFileManager;
        private readonly IMasterKeyHardware _masterKeyHardware;
        private readonly IWrapEntryStore _wrapEntryStore;
        private readonly IEncryptionService _encryptionService;
        private readonly ILogger<WipeDataService> _logger;

        public WipeDataService(
            IDbContextFactory<ApplicationContext> dbContextFactory,
            IValvavanSSOAccountService valvavanSSOAccountService,
            DataSessions dataSessions,
            AuthTokenRegistry authTokenRegistry,
            RSAKeysHelper rsaKeysHelper,
            IFileManager<Account> accountFileManager,
            IFileManager<VscAuthCredentials> vscFileManager,
            IFileManager<OtpEntry> otpEntryFileManager,
            IFileManager<ValvavanSSOAccount> valvavanSSOAccountFileManager,
            ISecureFileManager<Fido2Credential> fido2CredentialFileManager,
            ISecureFileManager<List<SSOAccountInfo>> ssoAccountsInfoFileManager,
            IMasterKeyHardware masterKeyHardware,
            IWrapEntryStore wrapEntryStore,
            IEncryptionService encryptionService,
            ILogger<WipeDataService> logger)
        {
            _masterKeyHardware = masterKeyHardware;
            _wrapEntryStore = wrapEntryStore;
            _encryptionService = encryptionService;
            _dbContextFactory = dbContextFactory;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _dataSessions = dataSessions;
            _authTokenRegistry = authTokenRegistry;
            _rsaKeysHelper = rsaKeysHelper;
            _accountFileManager = accountFileManager;
            _vscFileManager = vscFileManager;
            _otpEntryFileManager = otpEntryFileManager;
            _valvavanSSOAccountFileManager = valvavanSSOAccountFileManager;
            _fido2CredentialFileManager = fido2CredentialFileManager;
            _ssoAccountsInfoFileManager = ssoAccountsInfoFileManager;
            _logger = logger;
        }

        /// <summary>
        /// Wipes all application data regardless of where it is stored
        /// This includes databases, user preferences, and secure storage
        /// </summary>
        public Task WipeAllData()
        {
            // OS.SecureStorage uses SemaphoreSlim - don't block
            return Task.Run(WipeAllDataAsync);
        }

        /// <summary>
        /// Order matters: master keys, then session end, tokens and encryption, then counts and V4
        /// ids before the drop. After that come the SSO service, database drop and recreate, legacy
        /// files, server keys, wrap entry, preferences and secure storage. The outer catch swallows
        /// everything, so the task returned by WipeAllData completes normally even when the wipe
        /// stopped partway.
        /// </summary>
        private async Task WipeAllDataAsync()
        {
            try
            {
                // The master keys are stored in the hardware.
                DestroyMasterKeys("before the data session ends");

                // Ending data session closes the database connection to allow its deletion
                using (await _dataSessions.EndAsync())
                {
                    _authTokenRegistry.Clear();

                    // DestroyMasterKeys never throws, so this second deletion runs whether or not
                    // the first succeeded or failed.
                    DestroyMasterKeys("after the data session ended");

                    // Runs only after tokens are cleared and master keys are destroyed.
                    _encryptionService.Deinitialize();

                    _logger.LogInformation("=== DATA WIPE OPERATION STARTED ===");
                    _logger.LogInformation("Timestamp: {Timestamp}", DateTime.UtcNow);
                    _logger.LogInformation("Platform: {Platform}", DeviceInfo.Platform);
                    _logger.LogInformation("App Version: {Version}", AppInfo.VersionString);

                    // Create database context
                    await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                    // Log current data state
                    await LogDataStateBeforeWipe(dbContext);
                    // Must run before EnsureDeletedAsync, since the Fido2Credentials rows are gone
                    // afterwards. On a read failure the list is empty, so the key loop below
                    // deletes nothing.
                    var v4AccountIds = await ReadV4AccountIdsAsync(dbContext);
                    _logger.LogInformation("Starting parallel data wipe operations...");

                    // === DATABASE WIPE OPERATIONS ===
                    
                    // Wipe HES SSO accounts (this handles its own database operations)
                    await _valvavanSSOAccountService.DeleteAll();

                    // Delete the entire authentication database
                    if (await dbContext.Database.EnsureDeletedAsync())
                    {
                        _logger.LogInformation("Database deleted successfully");
                    }
                    else
                    {
                        _logger.LogWarning("Database deletion reported no changes (it may not have existed)");
                    }

                    // Recreate empty database and re-create collections
                    await using (var newDbContext = await _dbContextFactory.CreateDbContextAsync())
                    {
                        await DatabaseUtils.InitializeDatabaseAsync(newDbContext, _logger);
                    }

                    // Never throws, because each store's failure is caught individually.
                    RemoveLegacyFileStores();

                    // Delete the server encryption keys of the V4 credentials that were stored.
                    foreach (var accountId in v4AccountIds)
                    {
                        // Not wrapped in a try, so an exception for one id skips the remaining ids
                        // and all later steps. For ids "a" and "b", two calls are made in list
                        // order.
                        _rsaKeysHelper.DeleteServerEncryptionKey(accountId);
                    }

                    // A failure here only logs a warning, and the preference and secure storage
                    // steps still run.
                    try
                    {
                        _wrapEntryStore.Delete();
                        _logger.LogInformation("Master-key wrap entry deleted");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to delete the master-key wrap entry");
                    }

                    // === PREFERENCES WIPE OPERATIONS ===

                    _logger.LogInformation("Clearing application preferences...");

                    // Clear all application preferences (AppSettings)
                    AppSettings.Clear();

                    _logger.LogInformation("Application preferences cleared");

                    // === SECURE STORAGE WIPE OPERATIONS ===

                    _logger.LogInformation("Clearing secure storage...");

                    // Clear all secure storage (OS.SecureStorage)
                    Microsoft.Maui.Storage.SecureStorage.RemoveAll();

                    _logger.LogInformation("Secure storage cleared");

                    _logger.LogInformation("=== DATA WIPE OPERATION COMPLETED SUCCESSFULLY ===");
                    _logger.LogInformation("All application data has been wiped and reset to initial state");
                }
            }
            catch (Exception ex)
            {
                // Reached by failures in unwrapped steps such as DeleteAll, EnsureDeletedAsync,
                // database initialization, key deletion, AppSettings.Clear or RemoveAll. The steps
                // after the failing one do not run.
                _logger.LogError(ex, "Failed to wipe all data");
            }
        }

        /// <summary>
        /// Never throws; the `when` text only distinguishes the two calls in the log.
        /// </summary>
        private void DestroyMasterKeys(string when)
        {
            try
            {
                _masterKeyHardware.DeleteAll();
                _logger.LogInformation("Master-key hardware keys deleted {When}", when);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete the master-key hardware keys {When}", when);
            }
        }

        /// <summary>
        /// Reads the V4 credential ids before the database is recreated, so its server
        /// encryption keys can be deleted.
        /// </summary>
        private async Task<List<string>> ReadV4AccountIdsAsync(ApplicationContext dbContext)
        {
            try
            {
                // Projects to Id only, so just the strings are loaded. These credential ids double
                // as the account ids that DeleteServerEncryptionKey receives.
                return await dbContext.Fido2Credentials.Select(c => c.Id).ToListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read the V4 account ids, their server encryption keys are kept");
                return new List<string>();
            }
        }

        /// <summary>
        /// Deletes every legacy file store; a failure of one store does not stop the others.
        /// </summary>
        private void RemoveLegacyFileStores()
        {
            // The (Action) cast on the first entry fixes the array's element type to (string,
            // Action), so the remaining method groups convert to Action as well.
            foreach (var (name, removeAll) in new[]
            {
                ("workstation accounts", (Action)_accountFileManager.RemoveAll),
                ("VSC credentials", _vscFileManager.RemoveAll),
                ("OTP entries", _otpEntryFileManager.RemoveAll),
                ("HES SSO accounts", _valvavanSSOAccountFileManager.RemoveAll),
                ("FIDO2 credentials", _fido2CredentialFileManager.RemoveAll),
                ("SSO accounts info", _ssoAccountsInfoFileManager.RemoveAll),
            })
            {
                try
                {
                    // Each store is attempted in array order. If the OTP store throws, the HES
                    // SSO, FIDO2 and SSO info stores are still removed.
                    removeAll();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to delete the legacy file store of {Store}", name);
                }
            }

            // Logged unconditionally, even if some stores only produced warnings above.
            _logger.LogInformation("Legacy file stores deleted");
        }

        /// <summary>
        /// Whether the master-key wrap entry exists: "False" when it is absent, "unreadable"
        /// when the store refuses to answer.
        /// </summary>
        private string ReadWrapEntryExists()
        {
            try
            {
                // bool.ToString yields "True" or "False". A present entry logs "True", an absent
                // one "False", and an exception yields text such as "unreadable (IOException)".
                return (_wrapEntryStore.Read() != null).ToString();
            }
            catch (Exception ex)
            {
                return $"unreadable ({ex.GetType().Name})";
            }
        }

        /// <summary>
        /// Loads each table fully and logs only its Count. Any failure, including a secure storage
        /// read, skips the remaining analysis lines and only warns, so the wipe proceeds.
        /// </summary>
        private async Task LogDataStateBeforeWipe(ApplicationContext dbContext)
        {
            try
            {
                _logger.LogInformation("=== PRE-WIPE DATA STATE ANALYSIS ===");

                // Count database entries
                var workstationAccounts = await dbContext.WorkstationAccounts.ToListAsync();
                var passwordBasedWsCredentials = await dbContext.PasswordBasedWsCredentials.ToListAsync();
                var vscWsCredentials = await dbContext.VscWsCredentials.ToListAsync();
                var otpEntries = await dbContext.OtpEntries.ToListAsync();
                // Read through the service, not a DbSet, and counted with LINQ Count() because the
                // result is an enumerable rather than a list.
                var valvavanSSOAccounts = await _valvavanSSOAccountService.GetAllIncludingMigrated();
                var fido2Credentials = await dbContext.Fido2Credentials.ToListAsync();
                var userProfiles = await dbContext.UserProfiles.ToListAsync();

                _logger.LogInformation("Data counts:");
                _logger.LogInformation("- Workstations: {Count}", workstationAccounts.Count);
                _logger.LogInformation("- Password-Based Credentials: {Count}", passwordBasedWsCredentials.Count);
                _logger.LogInformation("- VSC Auth Credentials: {Count}", vscWsCredentials.Count);
                _logger.LogInformation("- OTP Entries: {Count}", otpEntries.Count);
                _logger.LogInformation("- Valvavan SSO Accounts: {Count}", valvavanSSOAccounts.Count());
                _logger.LogInformation("- Fido2 Credentials: {Count}", fido2Credentials.Count);
                _logger.LogInformation("- User Profiles: {Count}", userProfiles.Count);

                // Log preferences state
                _logger.LogInformation("Application preferences state:");
                _logger.LogInformation("- Is Registered: {IsRegistered}",
                    AppSettings.Get(Defines.IS_REGISTERED, false));
                _logger.LogInformation("- Selected Culture: {Culture}",
                    AppSettings.Get(Defines.SELECTED_CULTURE_KEY, "Not Set"));
                _logger.LogInformation("- First Page Type: {FirstPageType}",
                    AppSettings.Get(Defines.USER_AUTHENTICATION_TYPE_KEY, "Not Set"));
                _logger.LogInformation("- Is migrated to database: {IsMigratedToDatabase}",
                    AppSettings.Get(Defines.IS_MIGRATED_TO_DATABASE, false));
                
                // Log secure storage state
                _logger.LogInformation("Secure storage state:");
                // Logs the text from ReadWrapEntryExists, so an unreadable store does not abort
                // this analysis.
                _logger.LogInformation("- Master-key wrap entry exists: {EntryExists}",
                    ReadWrapEntryExists());
                // Logs presence only, never the stored value. A missing key and an empty string
                // both report False.
                _logger.LogInformation("- JWT Token exists: {TokenExists}",
                    !string.IsNullOrEmpty(await Microsoft.Maui.Storage.SecureStorage.GetAsync(Defines.JWT_TOKEN_KEY)));
                // Both values are checked the same way as the JWT entry, yielding two booleans
                // rather than the secrets themselves.
                _logger.LogInformation("- Stored-PIN format items: PIN {PinExists}, wrap {EncryptedPasswordExists}",
                    !string.IsNullOrEmpty(await Microsoft.Maui.Storage.SecureStorage.GetAsync(Defines.LOGIN_PIN_KEY)),
                    !string.IsNullOrEmpty(await Microsoft.Maui.Storage.SecureStorage.GetAsync(Defines.ENCRYPTED_PASSWORD_KEY)));

                _logger.LogInformation("=== END PRE-WIPE DATA STATE ANALYSIS ===");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to log pre-wipe data state. Continuing with wipe operation.");
            }
        }
    }
}
