/*
 * Produces an App Attest attestation for a server challenge by hashing the challenge, generating a
 * key and asking the device service to attest it. Only the "server unavailable" error is retried,
 * after waiting 1 and then 2 seconds; any other error reaches the caller unchanged. When the
 * device does not support the service, null is returned instead of bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DeviceCheck;
using Foundation;
using CyneZa.Exceptions;
using Microsoft.Extensions.Logging;

#nullable enable

namespace CyneZa.Platforms.iOS.Utils;

public class ApplicationAttestation
{
    /// <summary>
    /// Retry intervals used while the App Attest service reports that it is
    /// unavailable. Other faults are not retried.
    /// </summary>
    private static readonly TimeSpan[] RetryDelays = new[]
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(2)
    };

    public static async Task<byte[]> GetAttestationData(string challenge, ILogger log)
    {
        // The UTF-8 challenge is reduced to a 32-byte SHA-256 digest, and that digest is what the
        // attestation binds to.
        var hash = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(challenge));

        var appAttestService = DCAppAttestService.SharedService;
        if (!appAttestService.Supported)
        {
            return null!; // Not Supported
        }

        // A new key is generated on every call, and the same key id is reused across all retries.
        var keyId = await appAttestService.GenerateKeyAsync();

        // Trace: attempt 1 fails with unavailable and waits 1s; attempt 2 fails and waits 2s;
        // attempt 3 fails and, now past both delays, throws LocalizationException, so there are at
        // most three attest calls.
        int attempt = 1;
        while (true)
        {
            try
            {
                var attestation = await appAttestService.AttestKeyAsync(keyId, NSData.FromArray(hash));

                return attestation.ToArray();
            }
            catch (NSErrorException ex) when (IsServiceUnavailable(ex) && attempt <= RetryDelays.Length)
            {
                log.LogWarning("App Attest service unavailable on attempt {Attempt} (code {Code}), retrying", attempt, ex.Code);
                await Task.Delay(RetryDelays[attempt - 1]);
                attempt++;
            }
            catch (NSErrorException ex) when (IsServiceUnavailable(ex) && attempt > RetryDelays.Length)
            {
                throw new LocalizationException(
                    "Exception.AppAttest.ServiceUnavailable", ex);
            }
        }
    }

    private static bool IsServiceUnavailable(NSErrorException ex)
    {
        return ex.Domain == (string)DCErrorExtensions.GetDomain(DCError.ServerUnavailable)
            && ex.Code == (nint)(long)DCError.ServerUnavailable;
    }
}
