/*
 * After login, moves four kinds of stored account data into database storage once, then starts
 * server tasks. ExecuteAsync reads a persisted preference flag. Only while that flag is unset does
 * it run StartMigrationToDatabaseProcedure, which migrates FIDO2 credentials, SSO accounts, OTP
 * entries and workstation accounts in that order and then sets the flag. Failures in either step
 * are logged, not thrown.
 */
using System;
using System.Threading.Tasks;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules
{
    class LoggedInBackgroundTaskExecutor : ILoggedInBackgroundTaskExecutor
    {
        private readonly IServerTasksExecutor _serverTasksExecutor;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IOtpEntriesService _otpEntriesService;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly ILogger<LoggedInBackgroundTaskExecutor> _logger;

        public LoggedInBackgroundTaskExecutor(
            IServerTasksExecutor serverTasksExecutor,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            IValvavanSSOAccountService valvavanSSOAccountService,
            IOtpEntriesService otpEntriesService,
            IWorkstationAccountsService workstationAccountsService,
            ILogger<LoggedInBackgroundTaskExecutor> logger)
        {
            _serverTasksExecutor = serverTasksExecutor;
            _fido2CredentialsService = fido2CredentialsService;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _otpEntriesService = otpEntriesService;
            _workstationAccountsService = workstationAccountsService;
            _logger = logger;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // The flag reads as false when it was never written, so a fresh install goes
                // through migration.
                if (!Preferences.Get(Defines.IS_MIGRATED_TO_DATABASE, false))
                {
                    // The migration procedure catches its own exceptions, so a failed migration
                    // still lets the server tasks below run.
                    await StartMigrationToDatabaseProcedure();
                }

                // Started without await, so ExecuteAsync completes without waiting for the server
                // tasks to finish.
                _serverTasksExecutor.ExecuteServerTasksAsync(true, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed executing of background tasks after user logged in");
            }
        }

        #region Database migration methods

        private async Task StartMigrationToDatabaseProcedure()
        {
            try
            {
                _logger.LogInformation("Starting migration procedure to database storage");

                // Each migration waits for the previous one, and an exception skips the remaining
                // services and the flag update.
                await _fido2CredentialsService.MigrateToDatabaseAsync();
                await _valvavanSSOAccountService.MigrateToDatabaseAsync();
                await _otpEntriesService.MigrateToDatabaseAsync();
                await _workstationAccountsService.MigrateToDatabaseAsync();

                // Set only after all four migrations succeed. On any failure the flag stays false
                // and the whole procedure runs again on the next call of ExecuteAsync.
                Preferences.Set(Defines.IS_MIGRATED_TO_DATABASE, true);
                _logger.LogInformation("Migration procedure to database storage finished successfully");
            }
            catch (Exception ex)
            {
                // Logged and swallowed so the remaining post-login work continues.
                _logger.LogError(ex, "Failed migration procedure to database storage");
            }
        }

        #endregion
    }
}
