/*
 * Encodes and decodes the byte layout of a PIN wrap record. The layout is a version byte, a
 * length-prefixed salt, big-endian iterations and steps, a length-prefixed UTF-8 alias, a 12-byte
 * nonce, then the 48-byte seal. WriteHeader produces everything but the seal and is shared by
 * GetHeader, ToBytes and PinWrap.Create, so the associated data used for AES-GCM matches the
 * stored prefix. Parse reads the same layout through TryTake and TryTakeBlock, checks ranges and
 * the alias form, and returns null on any deviation.
 */
using System.Buffers.Binary;
using System.Text;

namespace CyneZa.MasterKey;

// Version 1 of the PIN wrap record. Every byte of the header becomes
// authenticated data on the way out.
public sealed class PinWrapRecord
{
    public const byte CurrentVersion = 1;

    internal const int NonceSize  = 12; // AES-GCM nonce
    internal const int SealedSize = 32 + 16; // AES-256 key + GCM tag

    private const int MinSaltSize = 16;

    /// <summary>
    /// This is the upper bound on iterations accepted from disk; Parse rejects anything above it or
    /// below 1.
    /// </summary>
    private const int MaxIterations = 10_000_000;
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false,
                                                          throwOnInvalidBytes: true);

    public required byte[]   Salt       { get; init; }
    public required int      Iterations { get; init; }
    public required int      Steps      { get; init; }
    public required string   KeyAlias   { get; init; }
    public required byte[]   Nonce      { get; init; }
    public required byte[]   Sealed     { get; init; }

    // Everything except the seal itself: version, salt, iterations, steps,
    // alias, nonce. Exposed separately so it can be bound as the GCM AAD.
    public byte[] GetHeader() => WriteHeader(Salt, Iterations, Steps, KeyAlias, Nonce);

    /// <summary>
    /// Example: a 32-byte salt and a 10-byte alias give a 65-byte header (1+1+32+4+4+1+10+12), and
    /// a 113-byte record once the 48-byte seal is appended.
    /// </summary>
    public byte[] ToBytes()
    {
        byte[] header = GetHeader();
        var    body   = new byte[header.Length + Sealed.Length];
        int    at     = 0;
        new ReadOnlySpan<byte>(header).CopyTo(body.AsSpan(at, header.Length)); at += header.Length;
        new ReadOnlySpan<byte>(Sealed).CopyTo(body.AsSpan(at, Sealed.Length)); at += Sealed.Length;
        return body;
    }

    // Untrusted input off the disk. A record is rejected whole.
    public static PinWrapRecord? Parse(ReadOnlySpan<byte> data)
    {
        // at advances through data in the exact order WriteHeader wrote the fields.
        var at = 0;

        if (!TryTake(data, ref at, 1, out var version) || version[0] != CurrentVersion)
            return null;

        // The single length byte caps the salt at 255 bytes. A zero length fails inside
        // TryTakeBlock, and 1 to 15 bytes fail the minimum checked here.
        if (!TryTakeBlock(data, ref at, out var salt) || salt.Length < MinSaltSize)
            return null;

        if (!TryTake(data, ref at, 4, out var iterations) ||
            !TryTake(data, ref at, 4, out var steps))
            return null;

        if (!TryTakeBlock(data, ref at, out var aliasBytes))
            return null;

        if (!TryTake(data, ref at, NonceSize, out var nonce) ||
            !TryTake(data, ref at, SealedSize, out var sealed_))
            return null;

        // Fewer than a full record is already rejected above; trailing bytes
        // are rejected here.
        if (at != data.Length)
            return null;

        int iter  = BinaryPrimitives.ReadInt32BigEndian(iterations);
        int stps  = BinaryPrimitives.ReadInt32BigEndian(steps);

        // The upper bound on steps comes from ChainCalibration.MaxSteps. Zero and negative values
        // are rejected, including a big-endian field whose top bit is set.
        if (iter < 1 || iter > MaxIterations || stps < 1 || stps > ChainCalibration.MaxSteps)
            return null;

        string alias;
        try { alias = StrictUtf8.GetString(aliasBytes); }
        catch (DecoderFallbackException) { return null; }

        // The comparison is ordinal, so the prefix is matched character for character and
        // case-sensitively.
        if (!alias.StartsWith("HMKP_", StringComparison.Ordinal))
            return null;

        // ToArray copies each slice, so the record holds no reference into the input buffer.
        return new PinWrapRecord
        {
            Salt       = salt.ToArray(),
            Iterations = iter,
            Steps      = stps,
            KeyAlias   = alias,
            Nonce      = nonce.ToArray(),
            Sealed     = sealed_.ToArray(),
        };
    }

    internal static byte[] WriteHeader(byte[] salt, int iterations, int steps, string alias, byte[] nonce)
    {
        // Length is measured in UTF-8 bytes, not characters, because that is what the single
        // length byte stores.
        var aliasBytes = Encoding.UTF8.GetBytes(alias);

        if (salt.Length < MinSaltSize || salt.Length > 255)
            throw new ArgumentException($"Salt is {salt.Length} bytes", nameof(salt));
        if (aliasBytes.Length is > 255 or 0)
            throw new ArgumentException($"Alias is {aliasBytes.Length} bytes", nameof(alias));
        if (nonce.Length != NonceSize)
            throw new ArgumentException($"Nonce is {nonce.Length} bytes, expected {NonceSize}", nameof(nonce));

        // The buffer is sized exactly. For example, a 16-byte salt and a 5-byte alias give
        // 1+1+16+4+4+1+5+12 = 44 bytes.
        var buf  = new byte[1 + 1 + salt.Length + 4 + 4 + 1 + aliasBytes.Length + NonceSize];
        var span = buf.AsSpan();

        span[0] = CurrentVersion; span = span[1..];
        span[0] = (byte)salt.Length; span = span[1..];
        salt.CopyTo(span); span = span[salt.Length..];

        BinaryPrimitives.WriteInt32BigEndian(span, iterations); span = span[4..];
        BinaryPrimitives.WriteInt32BigEndian(span, steps);      span = span[4..];

        span[0] = (byte)aliasBytes.Length; span = span[1..];
        aliasBytes.CopyTo(span); span = span[aliasBytes.Length..];

        nonce.CopyTo(span);

        return buf;
    }

    private static bool TryTake(ReadOnlySpan<byte> data, ref int offset, int count, out ReadOnlySpan<byte> taken)
    {
        // Comparing the remaining length, instead of computing offset+count, keeps a large count
        // from overflowing. On failure the offset is left unchanged.
        if (data.Length - offset < count) { taken = default; return false; }
        taken = data.Slice(offset, count);
        offset += count;
        return true;
    }

    private static bool TryTakeBlock(ReadOnlySpan<byte> data, ref int offset, out ReadOnlySpan<byte> block)
    {
        block = default;
        // A zero length byte counts as failure. If the data is too short for the block, offset has
        // already moved past the length byte, which matters little since the caller then returns
        // null.
        return TryTake(data, ref offset, 1, out var len) && len[0] > 0 &&
               TryTake(data, ref offset, len[0], out block);
    }
}
