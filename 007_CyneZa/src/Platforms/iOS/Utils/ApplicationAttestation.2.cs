/*
 * Produces an App Attest attestation for a challenge string: the challenge's UTF-8 bytes are
 * hashed with SHA-256, and that hash is bound to a freshly generated key. Returns null on devices
 * where the service is unsupported.
 */
using DeviceCheck;
using Foundation;
using System.Security.Cryptography;
using System.Text;

namespace CyneZa.Platforms.iOS.Utils
{
    public class ApplicationAttestation
    {
        public static async Task<byte[]> GetAttestationData(string challenge)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(challenge));

            var appAttestService = DCAppAttestService.SharedService;
            if (appAttestService.Supported)
            {
                // Each call creates a new key, so every attestation comes from a different key id.
                var keyId = await appAttestService.GenerateKeyAsync();
                var attestation = await appAttestService.AttestKeyAsync(keyId, NSData.FromArray(hash));
                return attestation.ToArray();
            }
            return null;
        }
    }
}
