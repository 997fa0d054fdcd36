/*
 * Runs app startup work: a one-time move of FIDO2 credentials, the SSO account, OTP entries and
 * workstation accounts into database storage, gated by a preference flag, then shows the
 * update-required page when the cached compatibility result demands it. Server initialization is
 * launched separately on a thread-pool task that no caller awaits. Each path catches and logs its
 * own exceptions, so a failure never stops startup.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.VersionCompatibility;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.AppStartup
{
    internal class AppStartupBackgroundTaskExecutor(IAuthenticatorFido2CredentialsService fido2CredentialsService,
                                                  IValvavanSSOAccountService valvavanSSOAccountService,
                                                  IOtpEntriesService otpEntriesService,
                                                  IWorkstationAccountsService workstationAccountsService,
                                                  IServerInitializationCoordinator serverInitializationCoordinator,
                                                  IVersionCompatibilityService versionCompatibilityService,
                                                  ILogger<AppStartupBackgroundTaskExecutor> logger
                                                   ) : IAppStartupBackgroundTaskExecutor
    {
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService = fido2CredentialsService;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService = valvavanSSOAccountService;
        private readonly IOtpEntriesService _otpEntriesService = otpEntriesService;
        private readonly IWorkstationAccountsService _workstationAccountsService = workstationAccountsService;
        private readonly IServerInitializationCoordinator _serverInitializationCoordinator = serverInitializationCoordinator;
        private readonly IVersionCompatibilityService _versionCompatibilityService = versionCompatibilityService;
        private readonly ILogger<AppStartupBackgroundTaskExecutor> _logger = logger;

        public async Task ExecuteAsync()
        {
            try
            {
                // Migration is awaited before the compatibility check, so the update page appears
                // only after migration has finished or failed.
                if (!Preferences.Get(Defines.IS_MIGRATED_TO_DATABASE, false))
                    await StartMigrationToDatabaseProcedure();

                var cachedResult = await _versionCompatibilityService.GetCachedResultAsync();
                // A null cached result, meaning nothing has been cached, falls through like any
                // status other than Required and shows nothing.
                if (cachedResult?.AggregatedCompatibilityStatus == VersionCompatibilityStatus.Required)
                {
                    _logger.LogInformation("Cached version compatibility status is 'Required', showing update required page");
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
            // Returns at once without waiting; the discarded task is never observed, which is why
            // the method it runs catches everything itself.
            _ = Task.Run(RunBackgroundServerInitializationAsync);
        }

        private async Task RunBackgroundServerInitializationAsync()
        {
            try
            {
                // Any exception is logged here instead of escaping into the unobserved task.
                await _serverInitializationCoordinator.StartBackgroundInitializationAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Background server initialization failed");
            }
        }

        private async Task StartMigrationToDatabaseProcedure()
        {
            try
            {
                _logger.LogInformation("Starting migration procedure to database storage");
                // The four migrations run strictly in sequence; if one throws, the later ones are
                // skipped for this launch.
                await _fido2CredentialsService.MigrateToDatabaseAsync();
                await _valvavanSSOAccountService.MigrateToDatabaseAsync();
                await _otpEntriesService.MigrateToDatabaseAsync();
                await _workstationAccountsService.MigrateToDatabaseAsync();

                // The flag is set only after all four calls succeed, so any failure leaves it
                // false and the whole sequence, including migrations that already completed, runs
                // again on the next ExecuteAsync.
                Preferences.Set(Defines.IS_MIGRATED_TO_DATABASE, true);
                _logger.LogInformation("Migration procedure to database storage finished successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed migration procedure to database storage");
            }
        }
    }
}
