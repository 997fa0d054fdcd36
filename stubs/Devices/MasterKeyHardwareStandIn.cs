// Stands in for the phone's Secure Enclave and keychain behind IMasterKeyHardware (the iOS
// IosMasterKeyHardware): the PIN key is a P-256 key kept in a file of the app's data folder, the
// registration hold and the biometric envelope are files beside it, and the biometric prompt is the
// Plugin.Fingerprint stand-in's sensor.
using System.Security.Cryptography;
using CyneZa.Localization;
using CyneZa.MasterKey;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace CyneZa.StandIns
{
    public sealed class MasterKeyHardwareStandIn : IMasterKeyHardware
    {
        private readonly ILogger<MasterKeyHardwareStandIn> _logger;
        private readonly Dictionary<string, ECDiffieHellman> _keys = new(StringComparer.Ordinal);
        private readonly object _keyLock = new();

        public MasterKeyHardwareStandIn(ILogger<MasterKeyHardwareStandIn> logger)
        {
            _logger = logger;
        }

        private static string Folder => Path.Combine(FileSystem.AppDataDirectory, "SecureEnclave");

        private static string FileOf(string alias) => Path.Combine(Folder, alias);

        public HardwareResult<PinKey> CreatePinKey()
        {
            var alias = MasterKeyAliases.New(MasterKeyAliases.PinKeyPrefix);
            var key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
            Store(alias, key.ExportPkcs8PrivateKey());

            lock (_keyLock)
                _keys[alias] = key;

            _logger.LogInformation("Created PIN key {Alias} (stand-in, in a file)", alias);
            return HardwareResult<PinKey>.Ok(new PinKey(alias, KeySecurityLevel.Software));
        }

        public HardwareResult<byte[]> PinStep(string alias, byte[] input)
        {
            var hashed = P256HashToCurve.HashToCurve(input, PinWrap.Domain);

            lock (_keyLock)
            {
                if (!_keys.TryGetValue(alias, out var privateKey))
                {
                    if (Load(alias) is not { } stored)
                        return HardwareResult<byte[]>.Fail(HardwareOutcome.KeyMissing);

                    privateKey = ECDiffieHellman.Create();
                    privateKey.ImportPkcs8PrivateKey(stored, out _);
                    _keys[alias] = privateKey;
                }

                try
                {
                    // The point is the peer's public key; the shared secret is its X coordinate, as the
                    // enclave's standard ECDH exchange gives.
                    using var peer = ECDiffieHellman.Create(new ECParameters
                    {
                        Curve = ECCurve.NamedCurves.nistP256,
                        Q = new ECPoint { X = hashed[1..33], Y = hashed[33..65] },
                    });
                    return HardwareResult<byte[]>.Ok(privateKey.DeriveRawSecretAgreement(peer.PublicKey));
                }
                catch (CryptographicException ex)
                {
                    _logger.LogWarning("PIN step with {Alias}: the point was refused: {Error}", alias, ex.Message);
                    return HardwareResult<byte[]>.Fail(HardwareOutcome.Transient);
                }
            }
        }

        public HardwareResult<PlatformRecord> CreateRegistrationHold(byte[] masterKey)
        {
            var alias = MasterKeyAliases.New(MasterKeyAliases.RegistrationHoldPrefix);
            Store(alias, masterKey);

            _logger.LogInformation("Created registration hold {Alias}", alias);
            return HardwareResult<PlatformRecord>.Ok(new PlatformRecord(alias, Array.Empty<byte>()));
        }

        public HardwareResult<byte[]> UnwrapRegistrationHold(PlatformRecord record)
        {
            if (Load(record.Alias) is { } masterKey)
                return HardwareResult<byte[]>.Ok(masterKey);

            _logger.LogWarning("Unwrapping registration hold {Alias} failed: the item is gone", record.Alias);
            return HardwareResult<byte[]>.Fail(HardwareOutcome.KeyMissing);
        }

        public HardwareResult<PlatformRecord> CreateBiometricWrap(byte[] masterKey)
        {
            // Without enrolled biometrics there is nothing to wrap under.
            if (!CrossFingerprint.Current.IsAvailableAsync().GetAwaiter().GetResult())
            {
                _logger.LogWarning("Biometric wrap not created: biometry unavailable");
                return HardwareResult<PlatformRecord>.Fail(HardwareOutcome.Transient);
            }

            var alias = MasterKeyAliases.New(MasterKeyAliases.BiometricPrefix);
            Store(alias, masterKey);

            _logger.LogInformation("Created biometric wrap {Alias}", alias);
            return HardwareResult<PlatformRecord>.Ok(new PlatformRecord(alias, Array.Empty<byte>()));
        }

        public async Task<HardwareResult<byte[]>> UnwrapBiometricAsync(PlatformRecord record, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return HardwareResult<byte[]>.Fail(HardwareOutcome.Cancelled);

            if (!await CrossFingerprint.Current.IsAvailableAsync() || Load(record.Alias) is not { } masterKey)
            {
                _logger.LogWarning("Biometric wrap {Alias} invalidated: biometry or the item is gone", record.Alias);
                return HardwareResult<byte[]>.Fail(HardwareOutcome.KeyInvalidated);
            }

            // The item opens only after the user passes the biometric prompt.
            var title = LocalizedResources.Instance["Dialog.BiometricAuth.Title"];
            var scan = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(title, title), cancellationToken);
            var outcome = scan.Status switch
            {
                FingerprintAuthenticationResultStatus.Succeeded => HardwareOutcome.Success,
                FingerprintAuthenticationResultStatus.Canceled or FingerprintAuthenticationResultStatus.Failed => HardwareOutcome.Cancelled,
                FingerprintAuthenticationResultStatus.NotAvailable => HardwareOutcome.KeyInvalidated,
                _ => HardwareOutcome.Transient,
            };

            _logger.LogInformation("Biometric unwrap with {Alias} ended: {Status}: {Outcome}", record.Alias, scan.Status, outcome);
            return outcome == HardwareOutcome.Success
                ? HardwareResult<byte[]>.Ok(masterKey)
                : HardwareResult<byte[]>.Fail(outcome);
        }

        public HardwareResult<IReadOnlyList<string>> ListKeys()
        {
            var aliases = Directory.Exists(Folder)
                ? Directory.GetFiles(Folder).Select(Path.GetFileName).OfType<string>().Where(MasterKeyAliases.IsMasterKeyAlias).ToList()
                : new List<string>();
            return HardwareResult<IReadOnlyList<string>>.Ok(aliases);
        }

        public HardwareOutcome DeleteKey(string alias)
        {
            lock (_keyLock)
            {
                if (_keys.Remove(alias, out var key))
                    key.Dispose();
            }

            if (File.Exists(FileOf(alias)))
                File.Delete(FileOf(alias));
            return HardwareOutcome.Success;
        }

        public void DeleteAll()
        {
            foreach (var alias in ListKeys().Value!)
                DeleteKey(alias);
        }

        private static void Store(string alias, byte[] data)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(FileOf(alias), data);
        }

        private static byte[]? Load(string alias) => File.Exists(FileOf(alias)) ? File.ReadAllBytes(FileOf(alias)) : null;
    }
}
