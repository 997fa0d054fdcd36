/*
 * Serializes FIDO2 sign-ins per credential id. Each call waits on that id's semaphore, loads the
 * credential, and has Fido2AuthenticationHelper build the assertion. It then packs the assertion
 * with the app version and device details into a CyneZaSignInRequest and saves the credential back
 * before releasing the lock. Because the load and the save both happen under the lock, a second
 * call for the same id reads what the first one stored.
 */
using CyneZa.Communication;
using CyneZa.Communication.DTO;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Fido2;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Fido2NetLib;
using System.Collections.Concurrent;

namespace CyneZa.Modules.SSO.Services
{
    /// <summary>
    /// Coordinates FIDO2 assertion requests to prevent counter synchronization issues.
    /// Implements per-credential locking to ensure sequential counter updates.
    /// </summary>
    public class Fido2SignInRequestCoordinator : IFido2SignInRequestCoordinator
    {
        /// <summary>
        /// Holds one semaphore per credential id, created on first use and never removed. The
        /// dictionary belongs to this instance, so only calls through the same coordinator are
        /// serialized.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _credentialLocks = new();
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly ILogger<Fido2SignInRequestCoordinator> _logger;

        public Fido2SignInRequestCoordinator(
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            Fido2AuthenticationHelper fido2AuthenticationHelper,
            IPhoneInfoService phoneInfoService,
            ILogger<Fido2SignInRequestCoordinator> logger)
        {
            _fido2CredentialsService = fido2CredentialsService;
            _fido2AuthenticationHelper = fido2AuthenticationHelper;
            _phoneInfoService = phoneInfoService;
            _logger = logger;
        }

        /// <summary>
        /// Builds an assertion sign-in request while ensuring exclusive access to the credential's cryptographic counter.
        /// Prevents race conditions by serializing access per credential ID.
        /// </summary>
        public async Task<CyneZaSignInRequest> BuildSignInRequestAndPersistCounterAsync(
            string credentialId,
            AssertionOptions options,
            string origin,
            CancellationToken cancellationToken = default)
        {
            var semaphore = _credentialLocks.GetOrAdd(credentialId, _ => new SemaphoreSlim(1, 1));

            // The wait comes before try, so a cancelled wait throws without calling Release on a
            // semaphore it never acquired.
            await semaphore.WaitAsync(cancellationToken);
            try
            {
                _logger.LogInformation("Building sign-in request for credential {CredentialId}", credentialId);

                var fido2Credential = await _fido2CredentialsService.GetFido2Credential(credentialId);
                if (fido2Credential == null)
                {
                    // GetFido2Credential also returns null on read errors, so those end here too.
                    // The finally block still releases the lock.
                    throw new Exception($"No FIDO2 credential was found with id {credentialId}");
                }

                // The helper works on the same object that is saved below, so any change it makes
                // is what gets persisted. That entity came from a disposed context; Save finds it
                // by its non-empty Id and copies its fields onto a freshly loaded row.
                var assertionResponse = _fido2AuthenticationHelper.GetAssertionResponse(options, fido2Credential, origin);

                var request = new CyneZaSignInRequest
                {
                    AssertionResponse = assertionResponse.AssertionRawResponse,
                    ClientAppVersion = Microsoft.Maui.ApplicationModel.VersionTracking.CurrentVersion,
                    Model = _phoneInfoService.GetDeviceModel(),
                    OS = _phoneInfoService.GetOsWithVersion()
                };

                // Persist updated credential (counter increment) BEFORE releasing the lock
                await _fido2CredentialsService.Save(fido2Credential);
                _logger.LogInformation("Sign-in request built and counter persisted for credential {CredentialId}", credentialId);

                return request;
            }
            finally
            {
                // Runs on every path, including a failed save or a thrown exception, so one broken
                // request does not block later sign-ins for the same id.
                semaphore.Release();
            }
        }
    }
}
