#if IOS
using Foundation;
using CyneZa.Localization;
using CyneZa.MasterKey;
using LocalAuthentication;
using Microsoft.Extensions.Logging;
using Security;
using SecKey = Security.SecKey;

namespace CyneZa.Platforms.iOS.Security
{
    /// <summary>
    /// The iOS realisation of <see cref="IMasterKeyHardware"/>: <see cref="SecKey"/> in the Secure Enclave for the
    /// PIN key, and <c>SecItem</c> generic passwords for the registration hold and the biometric envelope.
    /// </summary>
    public sealed class IosMasterKeyHardware : IMasterKeyHardware
    {
        internal const string ItemService = "com.valvavan.masterkey";
        private const int KeySizeInBits = 256;

        private readonly ILogger<IosMasterKeyHardware> _logger;
        private readonly Dictionary<string, SecKey> _keys = new(StringComparer.Ordinal);
        private readonly object _keyLock = new();

        public IosMasterKeyHardware(ILogger<IosMasterKeyHardware> logger)
        {
            _logger = logger;
        }

        public HardwareResult<PinKey> CreatePinKey()
        {
            var alias = MasterKeyAliases.New("HMKP_");

            using var accessControl = new SecAccessControl(
                SecAccessible.WhenUnlockedThisDeviceOnly,
                SecAccessControlCreateFlags.PrivateKeyUsage);

            var parameters = new SecKeyGenerationParameters
            {
                KeyType = SecKeyType.ECSecPrimeRandom,
                KeySizeInBits = KeySizeInBits,
                TokenID = SecTokenID.SecureEnclave,
                PrivateKeyAttrs = new SecKeyParameters
                {
                    IsPermanent = true,
                    ApplicationTag = Tag(alias),
                    AccessControl = accessControl,
                },
            };

            var key = SecKey.CreateRandomKey(parameters, out NSError error);
            if (key is null)
            {
                _logger.LogError("Creating PIN key {Alias} failed: {Error}", alias, error?.LocalizedDescription);
                return HardwareResult<PinKey>.Fail(HardwareOutcome.Unavailable);
            }

            lock (_keyLock)
                _keys[alias] = key;

            _logger.LogInformation("Created PIN key {Alias} in the Secure Enclave", alias);
            return HardwareResult<PinKey>.Ok(new PinKey(alias, KeySecurityLevel.Hardware));
        }

        public HardwareResult<byte[]> PinStep(string alias, byte[] input)
        {
            var hashed = P256HashToCurve.HashToCurve(input, PinWrap.Domain);

            lock (_keyLock)
            {
                var (privateKey, lookup) = GetPrivateKey(alias);
                if (privateKey is null)
                    return HardwareResult<byte[]>.Fail(lookup);

                using var publicKey = SecKey.Create(
                    NSData.FromArray(hashed),
                    SecKeyType.ECSecPrimeRandom,
                    SecKeyClass.Public,
                    KeySizeInBits,
                    null,
                    out NSError createError);
                if (publicKey is null)
                {
                    // Not a valid point: refused.
                    _logger.LogWarning(
                        "PIN step with {Alias}: the point was refused: {Error}", alias, createError?.LocalizedDescription);
                    return HardwareResult<byte[]>.Fail(HardwareOutcome.Unavailable);
                }

                using var shared = privateKey.GetKeyExchangeResult(
                    SecKeyAlgorithm.EcdhKeyExchangeStandard, publicKey, new NSDictionary(), out NSError exchangeError);
                if (shared is null)
                {
                    // A key that no longer exists means the key is gone for good; anything else is transient.
                    _keys.Remove(alias);
                    var outcome = Exists(new SecRecord(SecKind.Key) { ApplicationTag = Tag(alias), KeyClass = SecKeyClass.Private })
                        ? HardwareOutcome.Unavailable
                        : HardwareOutcome.Invalidated;

                    _logger.LogWarning(
                        "PIN step with {Alias} failed: {Outcome}: {Error}", alias, outcome, exchangeError?.LocalizedDescription);
                    return HardwareResult<byte[]>.Fail(outcome);
                }

                return HardwareResult<byte[]>.Ok(shared.ToArray());
            }
        }

        // ---------- The registration hold ----------

        public HardwareResult<PlatformRecord> CreateRegistrationHold(byte[] masterKey)
        {
            var alias = MasterKeyAliases.New("HMKH_");

            var item = ItemQuery(alias);
            item.ValueData = NSData.FromArray(masterKey);
            item.Accessible = SecAccessible.WhenUnlockedThisDeviceOnly;

            var status = SecKeyChain.Add(item);
            if (status != SecStatusCode.Success)
            {
                _logger.LogError("Creating registration hold {Alias} failed: {Status}", alias, status);
                return HardwareResult<PlatformRecord>.Fail(HardwareOutcome.Unavailable);
            }

            _logger.LogInformation("Created registration hold {Alias}", alias);
            return HardwareResult<PlatformRecord>.Ok(new PlatformRecord(alias, Array.Empty<byte>()));
        }

        public HardwareResult<byte[]> UnwrapRegistrationHold(PlatformRecord record)
        {
            using var query = ItemQuery(record.Alias);

            var data = SecKeyChain.QueryAsData(query, false, out var status);
            if (status == SecStatusCode.Success && data is not null)
                return HardwareResult<byte[]>.Ok(data.ToArray());

            var outcome = status == SecStatusCode.ItemNotFound ? HardwareOutcome.Invalidated : HardwareOutcome.Unavailable;
            _logger.LogWarning("Unwrapping registration hold {Alias} failed: {Status}", record.Alias, status);
            return HardwareResult<byte[]>.Fail(outcome);
        }

        // ---------- The biometric envelope ----------

        public HardwareResult<PlatformRecord> CreateBiometricWrap(byte[] masterKey)
        {
            var (state, reason) = ReadBiometryState();
            if (state is null)
            {
                // Without enrolled biometrics there is nothing to wrap under.
                _logger.LogWarning("Biometric wrap not created: biometry unavailable ({Status})", reason);
                return HardwareResult<PlatformRecord>.Fail(HardwareOutcome.Unavailable);
            }

            var alias = MasterKeyAliases.New("HMKB_");

            // ThisDeviceOnly keeps the item out of iCloud Keychain and device/keychain transfer, so a wrap the
            // user enrolled here cannot silently appear on another device.
            using var accessControl = new SecAccessControl(
                SecAccessible.WhenPasscodeSetThisDeviceOnly,
                SecAccessControlCreateFlags.BiometryCurrentSet);

            var item = ItemQuery(alias);
            item.ValueData = NSData.FromArray(masterKey);
            item.AccessControl = accessControl;

            var status = SecKeyChain.Add(item);
            if (status != SecStatusCode.Success)
            {
                _logger.LogError("Creating biometric wrap {Alias} failed: {Status}", alias, status);
                return HardwareResult<PlatformRecord>.Fail(HardwareOutcome.Unavailable);
            }

            _logger.LogInformation("Created biometric wrap {Alias}", alias);
            return HardwareResult<PlatformRecord>.Ok(new PlatformRecord(alias, state));
        }

        public Task<HardwareResult<byte[]>> UnwrapBiometricAsync(PlatformRecord record, CancellationToken cancellationToken)
        {
            // Checked up front: once LAContext is disposed, the prompt's cancellation registration must not run.
            if (cancellationToken.IsCancellationRequested)
                return Task.FromResult(HardwareResult<byte[]>.Fail(HardwareOutcome.Cancelled));

            var (state, reason) = ReadBiometryState();

            if (state is null)
            {
                var outcome = reason switch
                {
                    LAStatus.BiometryNotEnrolled or LAStatus.PasscodeNotSet => HardwareOutcome.BiometricInvalidated,
                    LAStatus.BiometryLockout => HardwareOutcome.Cancelled,
                    _ => HardwareOutcome.Unavailable,
                };
                _logger.LogInformation(
                    "Biometric unwrap with {Alias}: biometry unavailable ({Status}): {Outcome}", record.Alias, reason, outcome);
                return Task.FromResult(HardwareResult<byte[]>.Fail(outcome));
            }

            if (record.Data.Length != 0 && !state.AsSpan().SequenceEqual(record.Data))
            {
                _logger.LogWarning("Biometric wrap {Alias} invalidated: the enrolled biometrics changed", record.Alias);
                return Task.FromResult(HardwareResult<byte[]>.Fail(HardwareOutcome.BiometricInvalidated));
            }

            if (!BiometricItemExists(record.Alias))
            {
                _logger.LogWarning("Biometric wrap {Alias} invalidated: the item is gone", record.Alias);
                return Task.FromResult(HardwareResult<byte[]>.Fail(HardwareOutcome.BiometricInvalidated));
            }

            // Returns at once; the user authenticates through Face ID/Touch ID (LAContext.LocalizedReason),
            // synchronously inside the Keychain call — so it is run off the caller's thread, and cancelling
            // the task cancels the prompt itself.
            return Task.Run(() => ReadBiometricItem(record.Alias, cancellationToken), CancellationToken.None);
        }

        private HardwareResult<byte[]> ReadBiometricItem(string alias, CancellationToken cancellationToken)
        {
            using var authenticationContext = new LAContext();
            authenticationContext.LocalizedFallbackTitle = string.Empty;
            authenticationContext.LocalizedReason = LocalizedResources.Instance["Dialog.BiometricAuth.Title"];

            using var registration = cancellationToken.Register(authenticationContext.Invalidate);

            using var query = ItemQuery(alias);
            query.AuthenticationContext = authenticationContext;

            var data = SecKeyChain.QueryAsData(query, false, out var status);
            if (status == SecStatusCode.Success && data is not null)
                return HardwareResult<byte[]>.Ok(data.ToArray());

            var outcome = status switch
            {
                SecStatusCode.ItemNotFound => HardwareOutcome.BiometricInvalidated,
                SecStatusCode.UserCanceled or SecStatusCode.AuthFailed => HardwareOutcome.Cancelled,
                _ => HardwareOutcome.Unavailable,
            };
            _logger.LogInformation("Biometric unwrap with {Alias} ended: {Status}: {Outcome}", alias, status, outcome);
            return HardwareResult<byte[]>.Fail(outcome);
        }

        /// <summary>
        /// Whether the item still exists, asked without showing a prompt.
        /// </summary>
        private static bool BiometricItemExists(string alias)
        {
            using var authenticationContext = new LAContext();
            authenticationContext.InteractionNotAllowed = true;

            using var query = ItemQuery(alias);
            query.AuthenticationContext = authenticationContext;

            SecKeyChain.QueryAsData(query, false, out var status);
            return status != SecStatusCode.ItemNotFound;
        }

        // ---------- Inventory and cleanup ----------

        public HardwareResult<IReadOnlyList<string>> ListKeys()
        {
            var keys = SecKeyChain.QueryAsRecord(
                new SecRecord(SecKind.Key) { KeyClass = SecKeyClass.Private }, 1000, out var keyStatus);

            var items = SecKeyChain.QueryAsRecord(
                new SecRecord(SecKind.GenericPassword)
                {
                    Service = ItemService,
                    // Authentication UI skipped: listing never shows a prompt.
                    AuthenticationUI = SecAuthenticationUI.Skip,
                },
                1000, out var itemStatus);

            bool NotAbsent(SecStatusCode s) => s is SecStatusCode.ItemNotFound or SecStatusCode.Success;
            if (!NotAbsent(keyStatus) || !NotAbsent(itemStatus))
            {
                _logger.LogWarning("Listing master-key aliases failed: keys {KeyStatus}, items {ItemStatus}", keyStatus, itemStatus);
                return HardwareResult<IReadOnlyList<string>>.Fail(HardwareOutcome.Unavailable);
            }

            var aliases = (keys ?? Array.Empty<SecRecord>())
                .Select(key => key.ApplicationTag is { } tag ? NSString.FromData(tag, NSStringEncoding.UTF8)?.ToString() : null)
                .Concat((items ?? Array.Empty<SecRecord>()).Select(item => item.Account))
                .OfType<string>()
                .Where(MasterKeyAliases.IsMasterKeyAlias)
                .ToList();

            return HardwareResult<IReadOnlyList<string>>.Ok(aliases);
        }

        public HardwareOutcome DeleteKey(string alias)
        {
            lock (_keyLock)
                _keys.Remove(alias);

            // One record per kind: delete with a kind-specific match whichever the alias.
            var record = alias.StartsWith("HMKP_", StringComparison.Ordinal)
                ? new SecRecord(SecKind.Key) { ApplicationTag = Tag(alias), KeyClass = SecKeyClass.Private }
                : ItemQuery(alias);

            var status = SecKeyChain.Remove(record);
            if (status is SecStatusCode.Success or SecStatusCode.ItemNotFound)
                return HardwareOutcome.Succeeded;

            _logger.LogWarning("Deleting {Alias} failed: {Status}", alias, status);
            return HardwareOutcome.Unavailable;
        }

        public void DeleteAll()
        {
            var listed = ListKeys();
            if (listed.IsSuccess)
            {
                foreach (var alias in listed.Value!)
                    DeleteKey(alias);
            }

            var status = SecKeyChain.Remove(new SecRecord(SecKind.GenericPassword) { Service = ItemService });
            if (status is not (SecStatusCode.Success or SecStatusCode.ItemNotFound))
                _logger.LogWarning("Deleting master-key items failed: {Status}", status);
        }

        // ---------- Helpers ----------

        private (SecKey?, HardwareOutcome) GetPrivateKey(string alias)
        {
            if (_keys.TryGetValue(alias, out var cached))
                return (cached, HardwareOutcome.Succeeded);

            var record = new SecRecord(SecKind.Key) { ApplicationTag = Tag(alias), KeyClass = SecKeyClass.Private };

            var loaded = SecKeyChain.QueryAsConcreteType(record, out var status);
            if (status == SecStatusCode.ItemNotFound)
                return (null, HardwareOutcome.Invalidated);

            if (status != SecStatusCode.Success || loaded is not SecKey key)
            {
                _logger.LogWarning("Loading PIN key {Alias} failed: {Status}", alias, status);
                return (null, HardwareOutcome.Unavailable);
            }

            _keys[alias] = key;
            return (key, HardwareOutcome.Succeeded);
        }

        private static SecRecord ItemQuery(string alias) => new(SecKind.GenericPassword) { Service = ItemService, Account = alias };

        private static NSData Tag(string alias) => NSData.FromString(alias, NSStringEncoding.UTF8)!;

        private static bool Exists(SecRecord query)
        {
            SecKeyChain.QueryAsRecord(query, out var status);
            return status != SecStatusCode.ItemNotFound;
        }

        /// <summary>
        /// The enrolled biometric set, or null and the reason biometry is not available.
        /// </summary>
        private static (byte[]? State, LAStatus Reason) ReadBiometryState()
        {
            using var authenticationContext = new LAContext();
            if (!authenticationContext.CanEvaluatePolicy(LAPolicy.DeviceOwnerAuthenticationWithBiometrics, out NSError? error))
                return (null, (LAStatus)(error?.Code ?? (long)LAStatus.BiometryNotAvailable));

            var state = OperatingSystem.IsIOSVersionAtLeast(18)
                ? authenticationContext.DomainState.Biometry.StateHash
                : authenticationContext.EvaluatedPolicyDomainState;

            return (state?.ToArray() ?? Array.Empty<byte>(), LAStatus.Success);
        }
    }
}
#endif
