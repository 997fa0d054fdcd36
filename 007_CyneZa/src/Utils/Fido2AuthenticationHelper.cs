/*
 * Emulates a software WebAuthn authenticator. GetAttestationResponse creates a new P-256 key pair
 * and credential record and returns a registration response with a "none" attestation.
 * GetAssertionResponse decrypts a stored credential, signs a login challenge with its private key
 * and advances its sign counter. Both build authenticator data from the SHA-256 hash of the
 * relying party ID, fixed flags and a fixed AAGUID, and both serialize client data JSON carrying
 * the challenge and origin. A per-instance lock serializes both methods, so calls on the same
 * helper cannot interleave a counter read and write-back.
 */
using Fido2NetLib;
using Fido2NetLib.Cbor;
using Fido2NetLib.Objects;
using CyneZa.Infrastructure.Entities;
using CyneZa.Models.Fido2;
using CyneZa.Modules.SSO.Services;
using CyneZa.Security;
using Microsoft.Extensions.Logging;
using System;
using System.Formats.Cbor;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CyneZa.Utils
{
    public class Fido2AuthenticationHelper
    {
        /// <summary>
        /// Fixed authenticator model identifier written into every attested credential data block;
        /// both methods parse it with new Guid, so it must remain a valid GUID string.
        /// </summary>
        private const string AAGUID = "{0D2A0A46-4EF5-4944-A6DA-D4BBE66B89F9}";
        /// <summary>
        /// User verified, user present and attested-data-included flags, sent unchanged for both
        /// registration and login.
        /// </summary>
        private const AuthenticatorFlags AUTHENTICATION_FLAGS = AuthenticatorFlags.UV
                                                              | AuthenticatorFlags.UP
                                                              | AuthenticatorFlags.AT;
        /// <summary>
        /// Guards both public methods; it only excludes concurrent calls on this instance, not on
        /// other helper instances.
        /// </summary>
        private readonly object _locker = new object();

        private readonly ILogger<Fido2AuthenticationHelper> _logger;

        public Fido2AuthenticationHelper(ILogger<Fido2AuthenticationHelper> logger)
        {
            _logger = logger;
        }

        public Fido2AttestationResponse GetAttestationResponse(CredentialCreateOptions createOptions, string origin)
        {
            lock (_locker)
            {
                byte[] credentialIdBytes = GenerateCredentialId();
                // The relying party ID hashed as UTF-8 gives the 32-byte rpIdHash that the
                // verifier compares against its own ID.
                byte[] rpIdHash = SHA256.HashData(Encoding.UTF8.GetBytes(createOptions.Rp.Id));
                // Registration starts the counter at 0; GetAssertionResponse later reads it back
                // from the credential record and increments it.
                uint signCount = 0;

                using ECDsa ecdsa = ECDsa.Create();
                ecdsa.GenerateKey(ECCurve.NamedCurves.nistP256);
                // Only the public point is needed here; the PKCS#8 export keeps the private key so
                // later logins can rebuild the signer through GetECDsaFromBytes.
                ECParameters ecParams = ecdsa.ExportParameters(false);
                byte[] privateKey = ecdsa.ExportPkcs8PrivateKey();
                CredentialPublicKey credentialPublicKey = GetCredentialPublicKey(ecParams);

                AttestedCredentialData attestedCredential = new AttestedCredentialData(
                    new Guid(AAGUID),
                    credentialIdBytes,
                    credentialPublicKey);

                AuthenticatorData authData = new AuthenticatorData(
                    rpIdHash,
                    AUTHENTICATION_FLAGS,
                    signCount,
                    attestedCredential);

                string credId = B64Encode(credentialIdBytes);
                AuthenticatorFido2Credential credential = AuthenticatorFido2CredentialsService.CreateAuthenticatorFido2Credentials(
                    credId, 
                    createOptions.Rp.Id, 
                    createOptions.Rp.Name, 
                    createOptions.User.Id, 
                    createOptions.User.Name, 
                    signCount, 
                    privateKey);

                // The challenge is base64url-encoded without padding; anonymous property names
                // become the JSON keys verbatim.
                var clientData = new
                {
                    type = "webauthn.create",
                    challenge = B64Encode(createOptions.Challenge),
                    origin = origin,
                    crossOrigin = false
                };

                byte[] attestationClientData = JsonSerializer.SerializeToUtf8Bytes(clientData);

                // Id is the base64url form of RawId, so both describe the same 32 bytes.
                AuthenticatorAttestationRawResponse fido2AttestationResponse = new AuthenticatorAttestationRawResponse()
                {
                    Id = B64Encode(credentialIdBytes),
                    RawId = credentialIdBytes,
                    Type = PublicKeyCredentialType.PublicKey,
                    Response = new AuthenticatorAttestationRawResponse.AttestationResponse()
                    {
                        AttestationObject = EncodeAttestationObject(authData.ToByteArray()),
                        ClientDataJson = attestationClientData,
                        Transports = new AuthenticatorTransport[] { AuthenticatorTransport.Internal },
                    },
                    ClientExtensionResults = new AuthenticationExtensionsClientOutputs()
                };

                Fido2AttestationResponse res = new Fido2AttestationResponse(fido2AttestationResponse, credential);

                return res;
            }
        }

        public Fido2AssertionResponse GetAssertionResponse(
            AssertionOptions options,
            AuthenticatorFido2Credential selectedCredential,
            string origin)
        {
            lock (_locker)
            {
                // The stored credential fields are decrypted through CryptoHelper before use; the
                // ID is stored as base64url text and decoded back to raw bytes.
                string credId = CryptoHelper.DecryptString(selectedCredential.CredentialId);
                byte[] credentialIdBytes = B64Decode(credId);
                byte[] privateKey = CryptoHelper.DecryptByteArray(selectedCredential.Keys);
                uint signCount = CryptoHelper.DecryptUint(selectedCredential.Counter);
                byte[] userHandle = CryptoHelper.DecryptByteArray(selectedCredential.UserHandle);

                var rpIdHash = SHA256.HashData(Encoding.UTF8.GetBytes(options.RpId));
                // In the default unchecked context a counter of uint.MaxValue wraps to 0 here.
                uint nextSignCount = signCount + 1;

                using var ecdsa = GetECDsaFromBytes(privateKey);
                // The private parameters are exported, but GetCredentialPublicKey reads only the
                // public point Q from them.
                var ecdsaParams = ecdsa.ExportParameters(true);

                CredentialPublicKey credentialPublicKey = GetCredentialPublicKey(ecdsaParams);
                AttestedCredentialData attestedCredential = new AttestedCredentialData(
                    new Guid(AAGUID),
                    credentialIdBytes,
                    credentialPublicKey);

                var authData = new AuthenticatorData(
                    rpIdHash,
                    AUTHENTICATION_FLAGS,
                    nextSignCount,
                    attestedCredential);

                byte[] authenticatorData = authData.ToByteArray();

                var clientData = new
                {
                    type = "webauthn.get",
                    challenge = B64Encode(options.Challenge),
                    origin = origin,
                    crossOrigin = false
                };

                byte[] assertionClientData = JsonSerializer.SerializeToUtf8Bytes(clientData);

                // The signed payload is authenticator data followed by the SHA-256 hash of the
                // client data JSON; verifiers rebuild it in this order.
                byte[] rawResponse =
                    [
                        .. authenticatorData,
                        .. SHA256.HashData(assertionClientData)
                    ];

                // WebAuthn ES256 signatures are ASN.1 DER sequences; the .NET default IEEE P1363
                // fixed-field format would not match that encoding.
                byte[] fido2Sig = ecdsa.SignData(rawResponse, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);

                // The new counter is written onto the caller's credential object and returned with
                // it; this method does not persist it.
                selectedCredential.Counter = CryptoHelper.EncryptUint(nextSignCount);

                var assertionResponse = new AuthenticatorAssertionRawResponse.AssertionResponse()
                {
                    AuthenticatorData = authenticatorData,
                    Signature = fido2Sig,
                    ClientDataJson = assertionClientData,
                    UserHandle = userHandle
                };

                AuthenticatorAssertionRawResponse fido2AssertionResponse = new AuthenticatorAssertionRawResponse()
                {
                    Response = assertionResponse,
                    Type = PublicKeyCredentialType.PublicKey,
                    Id = credId, 
                    RawId = credentialIdBytes,
                    ClientExtensionResults = new AuthenticationExtensionsClientOutputs()
                };

                return new Fido2AssertionResponse(fido2AssertionResponse, selectedCredential);
            }
        }

        /// <summary>
        /// Draws 32 bytes from the cryptographic random generator, which becomes a 43-character
        /// base64url ID.
        /// </summary>
        private byte[] GenerateCredentialId()
        {
            byte[] returnValue = new byte[32];
            
            using (var randBytesGenerator = RandomNumberGenerator.Create())
            {
                randBytesGenerator.GetBytes(returnValue);
                return returnValue;
            }
        }

        /// <summary>
        /// Base64url without padding: bytes FB FF encode as "+/8=", which this turns into "-_8".
        /// </summary>
        private static string B64Encode(byte[] data) =>
            Convert.ToBase64String(data)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');

        /// <summary>
        /// Reverses B64Encode; null or empty input returns null instead of throwing.
        /// </summary>
        private static byte[] B64Decode(string data)
        {
            if (string.IsNullOrEmpty(data))
                return null;

            string safe64 = data.Replace('-', '+').Replace('_', '/');
            // The length modulo 4 restores the padding, so "-_8" of length 3 becomes "+/8="; a
            // remainder of 1 is never valid base64 and FromBase64String throws.
            switch (safe64.Length % 4)
            {
                case 2: safe64 += "=="; break;
                case 3: safe64 += "="; break;
            }
            return Convert.FromBase64String(safe64);
        }

        private byte[] EncodeAttestationObject(byte[] authData)
        {
            // Builds the CBOR attestation object; the key order fmt, attStmt, authData already
            // follows the CTAP2 canonical shortest-key-first ordering.
            CborWriter writer = new CborWriter(CborConformanceMode.Ctap2Canonical);

            writer.WriteStartMap(3);  // 3 элемента

            writer.WriteTextString("fmt");
            writer.WriteTextString("none");  // no attestation statement

            writer.WriteTextString("attStmt");
            writer.WriteStartMap(0);  // empty
            writer.WriteEndMap();

            writer.WriteTextString("authData");
            writer.WriteByteString(authData);

            writer.WriteEndMap();

            return writer.Encode();
        }

        /// <summary>
        /// Converts a byte[] containing private key information to an ECDsa public/private keypair.
        /// </summary>
        /// <param name="bytes">The byte[] containing information for the ECDsa keypair.</param>
        /// <returns>An ECDsa instance initialized with the contents of the byte[].</returns>
        private ECDsa GetECDsaFromBytes(byte[] bytes)
        {
            ECDsa ecdsa = ECDsa.Create();
            ecdsa.ImportPkcs8PrivateKey(bytes, out int bytesRead);
            // A zero byte count means nothing was consumed, so it is treated as a failed import.
            if (bytesRead == 0)
            {
                throw new Exception("Failed to import private key");
            }

            return ecdsa;
        }

        /// <summary>
        /// Builds a COSE EC2 public key map from the point's raw X and Y coordinates; works with
        /// both public-only and full key parameters.
        /// </summary>
        private CredentialPublicKey GetCredentialPublicKey(ECParameters ecParams)
        {
            CborMap credentialPublicKey = new CborMap
            {
                { 1, 2 },     // kty: EC2 key type (COSE_KTY_EC2)
                { 3, -7 },    // alg: ES256/-7 (COSE_ALG_ES256)
                { -2, ecParams.Q.X }, // x-coordinate
                { -3, ecParams.Q.Y }, // y-coordinate
                { -1, 1 }     // crv: P-256 curve (COSE_CRV_P256)
            };

            return new CredentialPublicKey(credentialPublicKey);
        }
    }
}
