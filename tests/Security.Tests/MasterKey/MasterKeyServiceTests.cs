using System.Security.Cryptography;
using System.Text;
using CyneZa.MasterKey;
using Xunit;

namespace Security.Tests.MasterKey
{
    public class MasterKeyServiceTests
    {
        private static readonly byte[] MasterKey = RandomNumberGenerator.GetBytes(PinWrap.MasterKeySize);

        private readonly Hardware _hardware = new();
        private readonly Store _store = new();
        private readonly Counter _counter = new();
        private readonly MasterKeyService _service;

        public MasterKeyServiceTests() => _service = new MasterKeyService(_hardware, _store, _counter);

        private static byte[] Pin(string pin) => Encoding.UTF8.GetBytes(pin);

        [Fact]
        public void FirstPinUnlocksTheMasterKeyAndAWrongPinDoesNot()
        {
            Assert.Equal(HardwareOutcome.Success, _service.SetPin(MasterKey, Pin("1234"), releaseRegistrationHold: false));

            Assert.Equal(UnlockOutcome.WrongPin, _service.UnlockWithPin(Pin("4321")).Outcome);
            var unlocked = _service.UnlockWithPin(Pin("1234"));

            Assert.Equal(UnlockOutcome.Unlocked, unlocked.Outcome);
            Assert.Equal(MasterKey, unlocked.MasterKey);
        }

        [Fact]
        public void ChangedPinRewrapsTheSameKeyAndRetiresTheOldPinKey()
        {
            _service.SetPin(MasterKey, Pin("1234"), releaseRegistrationHold: false);
            var oldKeys = _hardware.PinKeys.Keys.ToList();

            Assert.Equal(HardwareOutcome.Success, _service.SetPin(MasterKey, Pin("9876"), releaseRegistrationHold: false));

            Assert.Equal(UnlockOutcome.WrongPin, _service.UnlockWithPin(Pin("1234")).Outcome);
            Assert.Equal(MasterKey, _service.UnlockWithPin(Pin("9876")).MasterKey);
            Assert.DoesNotContain(oldKeys.Single(), _hardware.PinKeys.Keys);
            Assert.Single(_hardware.PinKeys);
        }

        [Fact]
        public void OnlyVerifiedWrongPinsCountAndAnUnlockClearsTheCount()
        {
            _service.SetPin(MasterKey, Pin("1234"), releaseRegistrationHold: false);

            _service.UnlockWithPin(Pin("0000"));
            _service.UnlockWithPin(Pin("1111"));
            Assert.Equal(2, _counter.Count);

            // A counter that cannot be kept blocks the attempt instead of letting it run uncounted.
            _counter.Fails = true;
            Assert.Equal(UnlockOutcome.Transient, _service.UnlockWithPin(Pin("1234")).Outcome);
            _counter.Fails = false;

            Assert.Equal(UnlockOutcome.Unlocked, _service.UnlockWithPin(Pin("1234")).Outcome);
            Assert.Equal(0, _counter.Count);

            // An attempt the hardware could not run is given back.
            _counter.Count = 3;
            _hardware.DeleteAll();
            Assert.Equal(UnlockOutcome.KeyMissing, _service.UnlockWithPin(Pin("1234")).Outcome);
            Assert.Equal(3, _counter.Count);
        }

        [Fact]
        public void RegistrationHoldIsReleasedByTheFirstPinAndBiometricLegOpensBesideIt()
        {
            Assert.Equal(HardwareOutcome.Success, _service.HoldForRegistration(MasterKey));
            Assert.Equal(MasterKey, _service.UnwrapRegistrationHold().MasterKey);

            _service.SetPin(MasterKey, Pin("1234"), releaseRegistrationHold: true);

            Assert.Equal(UnlockOutcome.KeyMissing, _service.UnwrapRegistrationHold().Outcome);
            Assert.Empty(_hardware.Items);

            Assert.Equal(HardwareOutcome.Success, _service.EnableBiometric(MasterKey));
            _counter.Count = 2;
            var biometric = _service.UnlockWithBiometricAsync(CancellationToken.None).Result;
            Assert.Equal(MasterKey, biometric.MasterKey);
            Assert.Equal(0, _counter.Count);

            Assert.Equal(HardwareOutcome.Success, _service.DisableBiometric());
            Assert.Equal(UnlockOutcome.KeyMissing, _service.UnlockWithBiometricAsync(CancellationToken.None).Result.Outcome);
        }

        [Fact]
        public void UnreadableOrCorruptEntryIsReportedAndCostsNoAttempt()
        {
            _store.Text = "not a wrap entry";
            Assert.Equal(UnlockOutcome.DataCorrupt, _service.UnlockWithPin(Pin("1234")).Outcome);
            Assert.Equal(HardwareOutcome.Transient, _service.SetPin(MasterKey, Pin("1234"), releaseRegistrationHold: false));

            _store.Fails = true;
            Assert.Equal(UnlockOutcome.Transient, _service.UnlockWithPin(Pin("1234")).Outcome);

            Assert.Equal(0, _counter.Count);
            Assert.Equal("not a wrap entry", _store.Text);
        }

        /// <summary>
        /// The phone's key hardware as IMasterKeyHardware describes it: a P-256 key per PIN key,
        /// each step an ECDH with the input hashed to a curve point; hold and biometric items by alias.
        /// </summary>
        internal sealed class Hardware : IMasterKeyHardware
        {
            public readonly Dictionary<string, ECDiffieHellman> PinKeys = new();
            public readonly Dictionary<string, byte[]> Items = new();

            public HardwareResult<PinKey> CreatePinKey()
            {
                var alias = MasterKeyAliases.New(MasterKeyAliases.PinKeyPrefix);
                PinKeys[alias] = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
                return HardwareResult<PinKey>.Ok(new PinKey(alias, KeySecurityLevel.SecureEnclave));
            }

            public HardwareResult<byte[]> PinStep(string alias, byte[] input)
            {
                if (!PinKeys.TryGetValue(alias, out var key))
                    return HardwareResult<byte[]>.Fail(HardwareOutcome.KeyMissing);

                var point = P256HashToCurve.HashToCurve(input, PinWrap.Domain);
                using var peer = ECDiffieHellman.Create(new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = point[1..33], Y = point[33..] },
                });
                return HardwareResult<byte[]>.Ok(key.DeriveRawSecretAgreement(peer.PublicKey));
            }

            public HardwareResult<PlatformRecord> CreateRegistrationHold(byte[] masterKey) => Keep(MasterKeyAliases.RegistrationHoldPrefix, masterKey);

            public HardwareResult<byte[]> UnwrapRegistrationHold(PlatformRecord record) => Open(record);

            public HardwareResult<PlatformRecord> CreateBiometricWrap(byte[] masterKey) => Keep(MasterKeyAliases.BiometricPrefix, masterKey);

            public Task<HardwareResult<byte[]>> UnwrapBiometricAsync(PlatformRecord record, CancellationToken cancellationToken) => Task.FromResult(Open(record));

            public HardwareResult<IReadOnlyList<string>> ListKeys() => HardwareResult<IReadOnlyList<string>>.Ok(PinKeys.Keys.Concat(Items.Keys).ToList());

            public HardwareOutcome DeleteKey(string alias)
            {
                PinKeys.Remove(alias);
                Items.Remove(alias);
                return HardwareOutcome.Success;
            }

            public void DeleteAll()
            {
                PinKeys.Clear();
                Items.Clear();
            }

            private HardwareResult<PlatformRecord> Keep(string prefix, byte[] masterKey)
            {
                var alias = MasterKeyAliases.New(prefix);
                Items[alias] = masterKey.ToArray();
                return HardwareResult<PlatformRecord>.Ok(new PlatformRecord(alias, Array.Empty<byte>()));
            }

            private HardwareResult<byte[]> Open(PlatformRecord record)
                => Items.TryGetValue(record.Alias, out var key)
                    ? HardwareResult<byte[]>.Ok(key.ToArray())
                    : HardwareResult<byte[]>.Fail(HardwareOutcome.KeyMissing);
        }

        internal sealed class Store : IWrapEntryStore
        {
            public string Text;
            public bool Fails;

            public string Read() => Fails ? throw new IOException("store unreadable") : Text;

            public void Write(string entry) => Text = entry;

            public void Delete() => Text = null;
        }

        internal sealed class Counter : IAttemptCounter
        {
            public int Count;
            public bool Fails;

            public int Read() => Fails ? throw new IOException("counter unreadable") : Count;

            public void Write(int count) => Count = count;

            public void Reset() => Count = 0;
        }
    }
}
