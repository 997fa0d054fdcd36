namespace CyneZa.MasterKey;

/// <summary>The master key as stored by earlier versions.</summary>
public interface ILegacyMasterKeyStore
{
    bool HasWrap();

    byte[] ReadStoredPin();

    /// <summary>
    /// The PIN is taken as a span, so callers can pass a slice without copying it.
    /// </summary>
    byte[] Unwrap(ReadOnlySpan<byte> pin);

    void DeleteStoredPin();

    void DeleteAll();
}
