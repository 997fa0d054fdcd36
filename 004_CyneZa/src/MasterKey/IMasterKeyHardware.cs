/*
 * Declares the key hardware operations the master key relies on; all but DeleteAll report through
 * HardwareResult or HardwareOutcome rather than a bare value.
 */
namespace CyneZa.MasterKey;

/// <summary>The platform's key hardware, as the master key uses it.</summary>
public interface IMasterKeyHardware
{
    HardwareResult<PinKey> CreatePinKey();

    HardwareResult<byte[]> PinStep(string alias, byte[] input);

    HardwareResult<PlatformRecord> CreateRegistrationHold(byte[] masterKey);

    HardwareResult<byte[]> UnwrapRegistrationHold(PlatformRecord @record);

    HardwareResult<PlatformRecord> CreateBiometricWrap(byte[] masterKey);

    /// <summary>
    /// The only asynchronous, cancellable operation here.
    /// </summary>
    Task<HardwareResult<byte[]>> UnwrapBiometricAsync(PlatformRecord @record, CancellationToken cancellationToken);

    HardwareResult<IReadOnlyList<string>> ListKeys();

    HardwareOutcome DeleteKey(string alias);

    void DeleteAll();
}
