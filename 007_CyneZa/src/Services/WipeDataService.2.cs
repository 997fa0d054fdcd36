/*
 * Erases all locally stored application data in a fixed order: it resets the server-initialization
 * session state, logs a snapshot of what currently exists, deletes SSO accounts through their
 * service, drops the whole database, then clears preferences and secure storage. Each call creates
 * its own database context from the factory and disposes it in a finally block. Any exception
 * during the wipe is logged and swallowed, so the method returns normally even when a step throws.
 * The snapshot step has its own catch, so a logging failure does not stop the wipe.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;
using System.Linq;
using System.Threading.Tasks;
using CyneZa.Infrastructure.Data;
using CyneZa.Modules.AppStartup;

namespace CyneZa.Services;

public class WipeDataService : IWipeDataService
{
    private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
    private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
    private readonly IServerInitializationCoordinator _serverInitializationCoordinator;
    private readonly Microsoft.Extensions.Logging.ILogger<WipeDataService> _logger;

    public WipeDataService(
        IDbContextFactory<ApplicationContext> dbContextFactory,
        IValvavanSSOAccountService valvavanSSOAccountService,
        IServerInitializationCoordinator serverInitializationCoordinator,
        Microsoft.Extensions.Logging.ILogger<WipeDataService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _valvavanSSOAccountService = valvavanSSOAccountService;
        _serverInitializationCoordinator = serverInitializationCoordinator;
        _logger = logger;
    }

    /// <summary>
    /// Each step runs only after the previous one completes, and a throw skips everything after it.
    /// For example, if DeleteAll throws, the database, preferences and secure storage all stay
    /// intact and only the error log records it.
    /// </summary>
    public async Task WipeAllData()
    {
        try
        {
            // Reset session state for server initialization
            _serverInitializationCoordinator.ResetSessionState();

            _logger.LogInformation("=== DATA WIPE OPERATION STARTED ===");
            _logger.LogInformation("Timestamp: {Timestamp}", DateTime.UtcNow);
            _logger.LogInformation("Platform: {Platform}", DeviceInfo.Platform);
            _logger.LogInformation("App Version: {Version}", AppInfo.VersionString);

            // Get database context
            var dbContext = await _dbContextFactory.CreateDbContextAsync();
            
            // The finally block disposes the context on both success and failure, before the outer
            // catch logs any exception.
            try
            {
                // Log current data state before wipe
                await LogDataStateBeforeWipe(dbContext);

                _logger.LogInformation("Starting parallel data wipe operations...");

                // Step 1: Delete all ValvavanSSO accounts
                await _valvavanSSOAccountService.DeleteAll();

                // Step 2: Delete the entire database
                var dbDeleted = await dbContext.Database.EnsureDeletedAsync();
                // EnsureDeletedAsync returns false when no database existed. That case is only
                // logged as a warning, and the remaining steps still run.
                if (dbDeleted)
                    _logger.LogInformation("Database deleted successfully");
                else
                    _logger.LogWarning("Database deletion reported no changes (it may not have existed)");

                // Step 3: Clear all preferences
                _logger.LogInformation("Clearing application preferences...");
                // This removes every key in the default preferences store, including the
                // registration, culture and migration flags read in the snapshot.
                Preferences.Clear();
                _logger.LogInformation("Application preferences cleared");

                // Step 4: Clear all secure storage
                _logger.LogInformation("Clearing secure storage...");
                // This is synchronous and removes every secure storage entry, including the PIN,
                // token and encrypted password keys checked before the wipe.
                SecureStorage.RemoveAll();
                _logger.LogInformation("Secure storage cleared");

                _logger.LogInformation("=== DATA WIPE OPERATION COMPLETED SUCCESSFULLY ===");
                _logger.LogInformation("All application data has been wiped and reset to initial state");
            }
            finally
            {
                // Dispose the context
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to wipe all data");
        }
    }

    /// <summary>
    /// Loads each table fully into memory with ToListAsync just to read its count. Because it reads
    /// the tables before deletion, it must run before EnsureDeletedAsync.
    /// </summary>
    private async Task LogDataStateBeforeWipe(ApplicationContext dbContext)
    {
        try
        {
            _logger.LogInformation("=== PRE-WIPE DATA STATE ANALYSIS ===");

            // Log current data counts
            var workstations = await dbContext.WorkstationAccounts.ToListAsync();
            var passwordBasedWsCredentials = await dbContext.PasswordBasedWsCredentials.ToListAsync();
            var vscAuthCredentials = await dbContext.VscWsCredentials.ToListAsync();
            var otpEntries = await dbContext.OtpEntries.ToListAsync();
            // SSO accounts are counted through the account service, including migrated ones,
            // rather than from a DbSet.
            var ssoAccounts = await _valvavanSSOAccountService.GetAllIncludingMigrated();
            var fido2Credentials = await dbContext.Fido2Credentials.ToListAsync();
            var userProfiles = await dbContext.UserProfiles.ToListAsync();

            _logger.LogInformation("Data counts:");
            _logger.LogInformation("- Workstations: {Count}", workstations.Count);
            _logger.LogInformation("- Password-Based Credentials: {Count}", passwordBasedWsCredentials.Count);
            _logger.LogInformation("- VSC Auth Credentials: {Count}", vscAuthCredentials.Count);
            _logger.LogInformation("- OTP Entries: {Count}", otpEntries.Count);
            _logger.LogInformation("- Valvavan SSO Accounts: {Count}", ssoAccounts.Count());
            _logger.LogInformation("- Fido2 Credentials: {Count}", fido2Credentials.Count);
            _logger.LogInformation("- User Profiles: {Count}", userProfiles.Count);

            // Log current preferences state
            _logger.LogInformation("Application preferences state:");
            // The defaults (false or "Not Set") are what gets logged when a key was never written.
            _logger.LogInformation("- Is Registered: {IsRegistered}", Preferences.Get(Defines.IS_REGISTERED, false));
            _logger.LogInformation("- Selected Culture: {Culture}", Preferences.Get(Defines.SELECTED_CULTURE_KEY, "Not Set"));
            _logger.LogInformation("- First Page Type: {FirstPageType}", Preferences.Get(Defines.USER_AUTHENTICATION_TYPE_KEY, "Not Set"));
            _logger.LogInformation("- Is migrated to database: {IsMigratedToDatabase}", Preferences.Get(Defines.IS_MIGRATED_TO_DATABASE, false));

            // Log secure storage state (without exposing sensitive data)
            _logger.LogInformation("Secure storage state:");
            // Only whether each secret is present is logged, as a boolean. A null or empty stored
            // value counts as absent.
            var pinExists = !string.IsNullOrEmpty(await SecureStorage.GetAsync(Defines.LOGIN_PIN_KEY));
            _logger.LogInformation("- PIN exists: {PinExists}", pinExists);

            var tokenExists = !string.IsNullOrEmpty(await SecureStorage.GetAsync(Defines.JWT_TOKEN_KEY));
            _logger.LogInformation("- JWT Token exists: {TokenExists}", tokenExists);

            var encryptedPasswordExists = !string.IsNullOrEmpty(await SecureStorage.GetAsync(Defines.ENCRYPTED_PASSWORD_KEY));
            _logger.LogInformation("- Encrypted Password exists: {EncryptedPasswordExists}", encryptedPasswordExists);

            _logger.LogInformation("=== END PRE-WIPE DATA STATE ANALYSIS ===");
        }
        catch (Exception ex)
        {
            // Failures here are downgraded to a warning and not rethrown, so WipeAllData continues
            // with the deletion steps.
            _logger.LogWarning(ex, "Failed to log pre-wipe data state. Continuing with wipe operation.");
        }
    }
}
