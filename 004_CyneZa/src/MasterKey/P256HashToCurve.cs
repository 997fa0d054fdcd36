/*
 * Turns a message and a domain tag into a P-256 point, always the same point for the same inputs,
 * returned as 65 bytes: 0x04, then X, then Y. ExpandMessageXmd stretches the input with SHA-256
 * into 96 bytes. ToField reduces each 48-byte half to a field element, MapToCurve sends each
 * element to a curve point, and Add sums the two points. All arithmetic runs on BigInteger modulo
 * P through Mod, so every intermediate value lies in [0, P). The class holds no state beyond
 * static readonly curve constants.
 */
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;

namespace CyneZa.MasterKey;

/// <summary>
/// The P-256 hash-to-curve of RFC 9380, suite P256_XMD:SHA-256_SSWU_RO_, returning a SEC1 uncompressed point.
/// </summary>
public static class P256HashToCurve
{
    private const int FieldSize = 32;
    /// <summary>
    /// 48 bytes is the 32 field bytes plus 16 more, so reducing a 384-bit number mod P leaves a
    /// negligible bias.
    /// </summary>
    private const int ExpandedFieldSize = 48;
    private const int HashSize = 32;
    /// <summary>
    /// Z_pad in ExpandMessageXmd is this many zero bytes, one full SHA-256 block.
    /// </summary>
    private const int HashBlockSize = 64;

    private static readonly BigInteger P = FromHex("ffffffff00000001000000000000000000000000ffffffffffffffffffffffff");
    private static readonly BigInteger A = P - 3;
    private static readonly BigInteger B = FromHex("5ac635d8aa3a93e7b3ebbd55769886bc651d06b0cc53b0f63bce3c3e27d2604b");

    // Z = -10 (RFC 9380 section 8.2).
    private static readonly BigInteger Z = P - 10;

    public static byte[] HashToCurve(ReadOnlySpan<byte> message, ReadOnlySpan<byte> domainSeparationTag)
    {
        // 2 * 48 = 96 bytes, one 48-byte chunk for each field element.
        var randomOracle = ExpandMessageXmd(message, domainSeparationTag, 2 * ExpandedFieldSize);

        var u0 = ToField(randomOracle.AsSpan(0, ExpandedFieldSize));
        var u1 = ToField(randomOracle.AsSpan(ExpandedFieldSize, ExpandedFieldSize));

        var (x, y) = Add(MapToCurve(u0), MapToCurve(u1));
        // Throws rather than ever encoding a point that fails the curve equation.
        if (!IsOnCurve((x, y)))
            throw new CryptographicException("Hash-to-curve produced a point off P-256");

        var point = new byte[1 + 2 * FieldSize];
        point[0] = 0x04;
        WriteField(x, point.AsSpan(1, FieldSize));
        WriteField(y, point.AsSpan(1 + FieldSize, FieldSize));
        return point;
    }

    private static byte[] ExpandMessageXmd(ReadOnlySpan<byte> message, ReadOnlySpan<byte> tag, int length)
    {
        // The tag's length goes into a single appended byte, so 0 and anything over 255 are
        // refused.
        if (tag.Length > 255 || tag.Length == 0)
            throw new ArgumentException($"Domain separation tag is {tag.Length} bytes", nameof(tag));

        // Rounds up: for 96 bytes, ell = (96 + 31) / 32 = 3 blocks.
        var ell = (length + HashSize - 1) / HashSize;

        // DST_prime = DST || I2OSP(len(DST), 1)
        var tagPrime = new byte[tag.Length + 1];
        tag.CopyTo(tagPrime);
        tagPrime[tag.Length] = (byte)tag.Length;

        // b_0 = H(Z_pad || msg || I2OSP(length, 2) || I2OSP(0, 1) || DST_prime)
        var b0Input = new List<byte>(HashBlockSize + message.Length + 3 + tagPrime.Length);
        b0Input.AddRange(new byte[HashBlockSize]);
        foreach (var b in message) b0Input.Add(b);
        b0Input.Add((byte)(length >> 8));
        b0Input.Add((byte)length);
        b0Input.Add(0);
        b0Input.AddRange(tagPrime);
        var b0 = SHA256.HashData(b0Input.ToArray());

        var uniformBytes = new byte[ell * HashSize];

        // b_1 = H(b_0 || I2OSP(1, 1) || DST_prime)
        var bi = new byte[HashSize];
        var blockInput = new byte[HashSize + 1 + tagPrime.Length];

        // bi starts as zeros, so the first block hashes b0 itself. Each later block hashes b0 XOR
        // the previous block, then the counter i, then DST_prime.
        for (var i = 1; i <= ell; i++)
        {
            for (var j = 0; j < HashSize; j++)
                blockInput[j] = (byte)(b0[j] ^ bi[j]);
            blockInput[HashSize] = (byte)i;
            tagPrime.CopyTo(blockInput, HashSize + 1);

            bi = SHA256.HashData(blockInput);
            bi.CopyTo(uniformBytes, (i - 1) * HashSize);
        }

        // For 96 bytes the three blocks fill the array exactly and nothing is cut.
        return uniformBytes[..length];
    }

    /// <summary>Simplified SWU onto P-256 (RFC 9380 section 6.6.2), returning an affine point.</summary>
    private static (BigInteger X, BigInteger Y) MapToCurve(BigInteger u)
    {
        var tv1 = Mod(Z * u * u);
        // If tv1² + tv1 is 0, Inverse returns 0 because 0^(P-2) is 0, and that zero selects the
        // exceptional branch.
        var inverse = Inverse(tv1 * tv1 + tv1);

        BigInteger x1;
        if (inverse.IsZero)
        {
            x1 = Mod(B * Inverse(Z * A));
        }
        else
        {
            x1 = Mod(Mod(-B * Inverse(A)) * (1 + inverse));
        }

        var gx1 = CurveRhs(x1);
        // x2 = Z·u²·x1. The map is built so that when g(x1) is not a square, g(x2) is, so one of
        // the two branches always has a root.
        var x2 = Mod(tv1 * x1);

        BigInteger x, y;
        if (IsSquare(gx1))
        {
            x = x1;
            y = Sqrt(gx1);
        }
        else
        {
            x = x2;
            y = Sqrt(CurveRhs(x2));
        }

        // Set the sign of y so it matches that of u.
        if (Mod(u).IsEven != Mod(y).IsEven)
            y = Mod(-y);

        return (x, y);
    }

    private static (BigInteger X, BigInteger Y) Add((BigInteger X, BigInteger Y) p, (BigInteger X, BigInteger Y) q)
    {
        BigInteger numerator, denominator;
        if (p.X == q.X)
        {
            // Doubling, unless q is the negation of p, whose sum is the point at infinity.
            if (Mod(p.Y + q.Y).IsZero)
                throw new CryptographicException("Hash-to-curve reached the point at infinity");

            numerator = Mod(3 * p.X * p.X + A);
            // The X values are equal and p.Y + q.Y is not 0, so q.Y = p.Y and 2·p.Y is nonzero.
            denominator = Inverse(Mod(2 * p.Y));
        }
        else
        {
            numerator = Mod(q.Y - p.Y);
            denominator = Inverse(Mod(q.X - p.X));
        }

        var slope = Mod(numerator * denominator);
        // Standard chord-and-tangent formulas in affine coordinates.
        var x = Mod(slope * slope - p.X - q.X);
        var y = Mod(slope * (p.X - x) - p.Y);
        return (x, y);
    }

    private static bool IsOnCurve((BigInteger X, BigInteger Y) point)
        => Mod(point.Y * point.Y) == CurveRhs(point.X);

    private static BigInteger CurveRhs(BigInteger x)
        => Mod(x * x * x + A * x + B);

    private static BigInteger Mod(BigInteger value)
    {
        // C# % keeps the sign of the dividend, so -3 % P is -3, which this line turns into P - 3.
        var result = value % P;
        return result.Sign < 0 ? result + P : result;
    }

    private static BigInteger Inverse(BigInteger value)
        => BigInteger.ModPow(Mod(value), P - 2, P);

    /// <summary>Euler's criterion: a is a square mod p when a^((p-1)/2) is 1 or 0.</summary>
    private static bool IsSquare(BigInteger value)
    {
        var reduced = Mod(value);
        return reduced.IsZero || BigInteger.ModPow(reduced, (P - 1) / 2, P).IsOne;
    }

    /// <summary>p is congruent to 3 mod 4, so a root is a^((p+1)/4).</summary>
    private static BigInteger Sqrt(BigInteger value)
        => BigInteger.ModPow(Mod(value), (P + 1) / 4, P);

    private static BigInteger ToField(ReadOnlySpan<byte> bytes)
        => Mod(new BigInteger(bytes, isUnsigned: true, isBigEndian: true));

    private static void WriteField(BigInteger value, Span<byte> destination)
    {
        // The unsigned byte array drops leading zeros, so a 31-byte value is written at offset 1
        // after a zero byte.
        var raw = value.ToByteArray(isUnsigned: true, isBigEndian: true);
        destination.Clear();
        raw.CopyTo(destination[(FieldSize - raw.Length)..]);
    }

    /// <summary>
    /// Without the leading "0", a first digit f would parse as a negative number.
    /// </summary>
    private static BigInteger FromHex(string hex)
        => BigInteger.Parse("0" + hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
}
