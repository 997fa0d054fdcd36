// Stand-in for the Plugin.Fingerprint NuGet package (not served here): CrossFingerprint.Current is
// a plain in-memory biometric sensor instead of the phone's Face ID / Touch ID / fingerprint reader.
// Its state is set by the host (phone stand-in): whether a sensor is present, whether a biometric is
// enrolled, and what the next scan gives (succeeds unless set to fail or cancel).
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new StandInFingerprint();
    }

    /// <summary>In-memory biometric sensor.</summary>
    public class StandInFingerprint : IFingerprint
    {
        public bool HasSensor { get; set; } = true;

        public bool IsEnrolled { get; set; } = true;

        /// <summary>What each scan gives: Succeeded, Failed or Canceled.</summary>
        public FingerprintAuthenticationResultStatus ScanOutcome { get; set; } = FingerprintAuthenticationResultStatus.Succeeded;

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            // With the alternative allowed, the device passcode serves when no biometric is enrolled.
            return Task.FromResult(HasSensor && (IsEnrolled || allowAlternativeAuthentication));
        }

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
                return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled };

            if (!await IsAvailableAsync(authRequestConfig.AllowAlternativeAuthentication))
                return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable };

            return new FingerprintAuthenticationResult { Status = ScanOutcome };
        }
    }
}
