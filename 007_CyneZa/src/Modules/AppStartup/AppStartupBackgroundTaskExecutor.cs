/*
 * Runs app startup work off the critical path. First, a one-time move of FIDO2 credentials, SSO
 * accounts, OTP entries and workstation accounts into database storage, gated by a settings flag.
 * Then a check of the cached version compatibility result, which may show the update-required
 * page. ExecuteAsync always runs the migration check before the compatibility check, and failures
 * in either are logged rather than thrown. Server initialization is started separately on the
 * thread pool, with its own error logging.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Modules.VersionCompatibility;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Security;
using System;
using CyneZa.Modules.SSO.Services;


namespace CyneZa.Modules.AppStartup;

internal class AppStartupBackgroundTaskExecutor : IAppStartupBackgroundTaskExecutor
{
    readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    readonly IValvavanSSOAccountService _valvavanSSOAccountService;
    readonly IOtpEntriesService _otpEntriesService;
    readonly IWorkstationAccountsService _workstationAccountsService;
    readonly IServerInitializationCoordinator _serverInitializationCoordinator;
    readonly IVersionCompatibilityService _versionCompatibilityService;
    readonly ILogger<AppStartupBackgroundTaskExecutor> _logger;

    public AppStartupBackgroundTaskExecutor(
        IAuthenticatorFido2CredentialsService fido2CredentialsService,
        IValvavanSSOAccountService valvavanSSOAccountService,
        IOtpEntriesService otpEntriesService,
        IWorkstationAccountsService workstationAccountsService,
        IServerInitializationCoordinator serverInitializationCoordinator,
        IVersionCompatibilityService versionCompatibilityService,
        ILogger<AppStartupBackgroundTaskExecutor> logger)
    {
        _fido2CredentialsService = fido2CredentialsService;
        _valvavanSSOAccountService = valvavanSSOAccountService;
        _otpEntriesService = otpEntriesService;
        _workstationAccountsService = workstationAccountsService;
        _serverInitializationCoordinator = serverInitializationCoordinator;
        _versionCompatibilityService = versionCompatibilityService;
        _logger = logger;
    }

    public async Task ExecuteAsync()
    {
        try
        {
            // The flag defaults to false, so a missing setting triggers migration; once the
            // migration sets it to true, later starts skip this step.
            if (!AppSettings.Get(Defines.IS_MIGRATED_TO_DATABASE, false))
            {
                await StartMigrationToDatabaseProcedure();
            }

            // Check cached version compatibility status
            var cachedResult = await _versionCompatibilityService.GetCachedResultAsync();
            // A null cached result, such as when no check has been stored yet, compares unequal to
            // Required, so no page is shown.
            if (cachedResult?.AggregatedCompatibilityStatus == VersionCompatibilityStatus.Required)
            {
                _logger.LogInformation("Cached version compatibility status is 'Required', showing update required page");

                // Check if we are already on the update required page or if page exists in history
                await _versionCompatibilityService.ShowUpdateRequiredPageIdempotentAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed executing of background tasks");
        }
    }

    public void StartBackgroundServerInitialization()
    {
        // The returned task is not awaited, so the caller returns at once; exceptions are caught
        // inside RunBackgroundServerInitializationAsync because no one observes this task.
        Task.Run(RunBackgroundServerInitializationAsync);
    }

    async Task RunBackgroundServerInitializationAsync()
    {
        try
        {
            await _serverInitializationCoordinator.StartBackgroundInitializationAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Background server initialization failed");
        }
    }

    /// <summary>
    /// Migrates the four stores in a fixed order; if any step throws, the later steps are skipped
    /// and the flag stays false, so the whole sequence reruns on the next start, including stores
    /// already moved.
    /// </summary>
    async Task StartMigrationToDatabaseProcedure()
    {
        try
        {
            _logger.LogInformation("Starting migration procedure to database storage");

            await _fido2CredentialsService.MigrateToDatabaseAsync();
            await _valvavanSSOAccountService.MigrateToDatabaseAsync();
            await _otpEntriesService.MigrateToDatabaseAsync();
            await _workstationAccountsService.MigrateToDatabaseAsync();

            // Set migration flag that migration has been completed
            AppSettings.Set(Defines.IS_MIGRATED_TO_DATABASE, true);
            _logger.LogInformation("Migration procedure to database storage finished successfully");
        }
        catch (Exception ex)
        {
            // Swallowing the error here lets ExecuteAsync continue to the version compatibility
            // check even after a failed migration.
            _logger.LogError(ex, "Failed migration procedure to database storage");
        }
    }
}
