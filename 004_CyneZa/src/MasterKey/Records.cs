/*
 * Defines the small records passed around the master-key code, and WrapEntry, which packs up to
 * three wrap legs into one Base64 text. Serialize writes a magic tag, a version byte and a flag
 * byte naming the legs that follow. The legs come in fixed order (Pin, RegistrationHold,
 * Biometric) as 2-byte length-prefixed blocks, followed by a SHA-256 of everything before. Parse
 * undoes this in the same order and returns null on bad Base64, a checksum mismatch, unknown
 * flags, a malformed leg, a wrong alias prefix or leftover bytes.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace CyneZa.MasterKey;

public sealed record PinKey(string Alias, KeySecurityLevel Level);
public sealed record PlatformRecord(string Alias, byte[] Data);

public sealed record UnlockResult(UnlockOutcome Outcome, byte[]? MasterKey = null)
{
    /// <summary>
    /// Maps a failed hardware outcome to the matching unlock outcome. Any value not listed, such as
    /// Success, throws, because there is no failure to report.
    /// </summary>
    internal static UnlockResult From(HardwareOutcome outcome) => outcome switch
    {
        HardwareOutcome.KeyMissing     => new(UnlockOutcome.KeyMissing),
        HardwareOutcome.KeyInvalidated => new(UnlockOutcome.KeyInvalidated),
        HardwareOutcome.Cancelled      => new(UnlockOutcome.Cancelled),
        HardwareOutcome.Transient      => new(UnlockOutcome.Transient),
        _ => throw new ArgumentException("A failed unlock needs an outcome other than Success", nameof(outcome)),
    };
}

// Version 2 of the wrap file. The three legs are independent and any of them
// may be absent.
public sealed record WrapEntry
{
    public const byte FormatVersion = 2;

    /// <summary>
    /// The bit values are part of the file format: Pin is 1, RegistrationHold 2 and Biometric 4, so
    /// a file with all three legs carries 7.
    /// </summary>
    [Flags]
    private enum Parts : byte { Pin = 1 << 0, RegistrationHold = 1 << 1, Biometric = 1 << 2 }

    private const int ChecksumSize = 32;
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false,
                                                          throwOnInvalidBytes: true);

    private static ReadOnlySpan<byte> Magic => "HMKW"u8; // Valvavan Master Key Wrap

    public PinWrapRecord?  Pin              { get; init; }
    public PlatformRecord? RegistrationHold { get; init; }
    public PlatformRecord? Biometric        { get; init; }

    public IReadOnlyCollection<string> KeyAliases =>
        new[] { Pin?.KeyAlias, RegistrationHold?.Alias, Biometric?.Alias }.OfType<string>().ToArray();

    // The whole-file SHA-256 is integrity only, not authenticity; it catches
    // a truncated or corrupted write.
    public string Serialize()
    {
        using var body = new MemoryStream();
        body.Write(Magic);
        body.WriteByte(FormatVersion);

        var parts = (Pin is not null             ? Parts.Pin : 0) |
                    (RegistrationHold is not null ? Parts.RegistrationHold : 0) |
                    (Biometric is not null        ? Parts.Biometric : 0);
        // Parse decides which legs to read from this byte alone, so it must match the writes below
        // exactly.
        body.WriteByte((byte)parts);

        if (Pin is not null)
            WriteBlock(body, Pin.ToBytes());
        if (RegistrationHold is not null)
            WritePlatformRecord(body, RegistrationHold);
        if (Biometric is not null)
            WritePlatformRecord(body, Biometric);

        byte[] contents = body.ToArray();
        // The checksum covers the magic, version, flags and every block.
        byte[] checksum = SHA256.HashData(contents);

        var file = new byte[contents.Length + checksum.Length];
        int at = 0;
        new ReadOnlySpan<byte>(contents).CopyTo(file.AsSpan(at, contents.Length)); at += contents.Length;
        new ReadOnlySpan<byte>(checksum).CopyTo(file.AsSpan(at, checksum.Length)); at += checksum.Length;

        // Example: an entry with no legs is 4+1+1+32 = 38 bytes, which encodes to 52 Base64
        // characters.
        return Convert.ToBase64String(file);
    }

    public static WrapEntry? Parse(string text)
    {
        byte[] file;
        try   { file = Convert.FromBase64String(text); }
        catch (FormatException) { return null; }

        // 38 bytes is the smallest possible file: magic, version, flag byte and checksum.
        if (file.Length < Magic.Length + 2 + ChecksumSize)
            return null;

        // Integrity is checked on the whole file before a single field is
        // believed.
        ReadOnlySpan<byte> contents = file.AsSpan(0, file.Length - ChecksumSize);
        if (!SHA256.HashData(contents).AsSpan().SequenceEqual(file.AsSpan(contents.Length)))
            return null;

        if (!contents.StartsWith(Magic) || contents[Magic.Length] != FormatVersion)
            return null;

        var parts  = (Parts)contents[Magic.Length + 1];
        // Any bit beyond the three known parts means a format this code does not read.
        if ((parts & ~(Parts.Pin | Parts.RegistrationHold | Parts.Biometric)) != 0)
            return null;

        int offset = Magic.Length + 2;
        PinWrapRecord?  pin   = null;
        PlatformRecord? hold  = null;
        PlatformRecord? bio   = null;

        if (parts.HasFlag(Parts.Pin))
        {
            // Parse order must mirror Serialize. The Pin leg is a single block whose content
            // PinWrapRecord.Parse checks in full.
            if (!TryReadBlock(contents, ref offset, out var record) ||
                (pin = PinWrapRecord.Parse(record)) is null)
                return null;
        }

        if (parts.HasFlag(Parts.RegistrationHold))
        {
            if ((hold = ReadPlatformRecord(contents, ref offset, "HMKH_")) is null)
                return null;
        }

        if (parts.HasFlag(Parts.Biometric))
        {
            if ((bio = ReadPlatformRecord(contents, ref offset, "HMKB_")) is null)
                return null;
        }

        // one record per file, trailing bytes are an error
        return offset == contents.Length
            ? new WrapEntry { Pin = pin, RegistrationHold = hold, Biometric = bio }
            : null;
    }

    private static void WritePlatformRecord(Stream stream, PlatformRecord record)
    {
        WriteBlock(stream, Encoding.UTF8.GetBytes(record.Alias));
        WriteBlock(stream, record.Data);
    }

    private static PlatformRecord? ReadPlatformRecord(ReadOnlySpan<byte> body, ref int offset, string prefix)
    {
        if (!TryReadBlock(body, ref offset, out var aliasBytes) ||
            !TryReadBlock(body, ref offset, out var data))
            return null;

        string alias;
        try { alias = StrictUtf8.GetString(aliasBytes); }
        catch (DecoderFallbackException) { return null; }

        // The prefix is matched ordinally: hold legs need "HMKH_" and biometric legs need "HMKB_",
        // as Parse passes them.
        return alias.StartsWith(prefix, StringComparison.Ordinal) ? new(alias, data.ToArray()) : null;
    }

    // Length-prefixed, because the record carries several variable-length
    // pieces.
    private static void WriteBlock(Stream stream, ReadOnlySpan<byte> data)
    {
        // The two-byte length limits a block to 65535 bytes; larger data throws rather than being
        // truncated.
        if (data.Length > ushort.MaxValue)
            throw new ArgumentException($"Block is {data.Length} bytes, more than {ushort.MaxValue}", nameof(data));

        Span<byte> length = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(length, (ushort)data.Length);
        stream.Write(length);
        stream.Write(data);
    }

    private static bool TryReadBlock(ReadOnlySpan<byte> body, ref int offset, out ReadOnlySpan<byte> block)
    {
        block = default;
        // Unlike the blocks in PinWrapRecord, a zero length is accepted here. An empty alias then
        // fails the prefix check, while an empty data block is kept.
        if (body.Length - offset < 2)
            return false;

        int length = BinaryPrimitives.ReadUInt16BigEndian(body[offset..]);
        offset += 2;

        if (body.Length - offset < length)
            return false;

        block  = body.Slice(offset, length);
        offset += length;
        return true;
    }
}
