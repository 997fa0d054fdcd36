/*
 * Produces two kinds of device-integrity evidence bound to a caller's challenge. The first is a
 * Play Integrity standard token whose request hash is the Base64 SHA-256 digest of the challenge.
 * The second is an Android Keystore certificate chain for a newly generated P-256 EC key, whose
 * attestation challenge is the challenge's UTF-8 bytes. The two methods share no state.
 */
using Android.Gms.Extensions;
using Java.Security;
using Java.Security.Cert;
using Java.Security.Spec;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Google.Android.Play.Core.Integrity;

namespace CyneZa.Platforms.Android.Utils
{
    class ApplicationAttestation
    {
        private const long CloudProjectNumber = 000000000000;

        public static async Task<string> GetIntegrityToken(string challenge)
        {
            var currentActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            var integrityManager = IntegrityManagerFactory.CreateStandard(currentActivity);
            // The token provider is prepared again on every call before the token is requested;
            // both steps are Play tasks awaited through AsAsync.
            var preparedToken = await integrityManager
                .PrepareIntegrityToken(StandardIntegrityManagerPrepareIntegrityTokenRequest
                .InvokeBuilder()
                .SetCloudProjectNumber(CloudProjectNumber)
                .Build()).AsAsync<IStandardIntegrityManagerStandardIntegrityTokenProvider>();
            // For example, any challenge string becomes its UTF-8 bytes, then a 32-byte digest,
            // then a 44-character Base64 string used as the request hash.
            var requestHash = SHA256.HashData(Encoding.UTF8.GetBytes(challenge));
            var tokenRequest = StandardIntegrityManagerStandardIntegrityTokenRequest.InvokeBuilder()
                .SetRequestHash(Convert.ToBase64String(requestHash))
                .Build();
            var integrityToken = await preparedToken.Request(tokenRequest)
                .AsAsync<StandardIntegrityManagerStandardIntegrityToken>();
            var token = integrityToken.Token();
            return token;
        }

        public static X509Certificate2[] GetCertChainFromKeystore(string challenge)
        {
            // Every call generates a key pair under this same alias, so the chain read back
            // afterwards belongs to the key just generated.
            var alias = "attestation_key";
            KeyStore keyStore = KeyStore.GetInstance("AndroidKeyStore");
            // The AndroidKeyStore must be loaded, with a null parameter, before entries can be
            // read from it.
            keyStore.Load(null);
            var keyGenSpec = new global::Android.Security.Keystore.KeyGenParameterSpec.Builder(
                alias,
                global::Android.Security.Keystore.KeyStorePurpose.Sign | global::Android.Security.Keystore.KeyStorePurpose.Verify
            )
            .SetDigests(global::Android.Security.Keystore.KeyProperties.DigestSha256)
            .SetAlgorithmParameterSpec(new ECGenParameterSpec("secp256r1"))
            .SetAttestationChallenge(Encoding.UTF8.GetBytes(challenge))
            .Build();
            var keyGeneratorSpi = KeyPairGenerator.GetInstance(global::Android.Security.Keystore.KeyProperties.KeyAlgorithmEc, "AndroidKeyStore");
            keyGeneratorSpi.Initialize(keyGenSpec);
            keyGeneratorSpi.GenerateKeyPair();

            // The chain is returned leaf first, with the attestation data in the leaf; each
            // certificate is converted to a .NET X509Certificate2 through its DER encoding.
            var certChain = keyStore.GetCertificateChain(alias);

            var parsedCertChain = certChain
                .Select(cert => X509CertificateLoader.LoadCertificate(cert.GetEncoded()))
                .ToArray();

            return parsedCertChain;
        }
    }
}
