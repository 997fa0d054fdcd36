/*
 * Builds a numeric PIN of the given length, six digits by default. Each digit comes from one
 * cryptographically random byte taken modulo 10, and a length of 0 gives an empty string.
 */
using System.Security.Cryptography;

namespace CyneZa.Utils;

public static class PinGeneratorHelper
{
    public static string GenerateSecureRandomPin(int length = 6)
    {
        using var rng = RandomNumberGenerator.Create();
        var bytes = new byte[length];
        rng.GetBytes(bytes);

        var chars = new char[length];
        for (int i = 0; i < length; i++)
        {
            chars[i] = (char)('0' + bytes[i] % 10);
        }

        return new string(chars);
    }
}
