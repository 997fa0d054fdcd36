/*
 * Builds a PIN of the requested length from cryptographic random bytes, turning each byte into a
 * digit by remainder 10, so byte 237 yields '7'; a length of 0 gives an empty string.
 */
using System.Security.Cryptography;

namespace CyneZa.Utils;

public static class PinGeneratorHelper
{
    public static string GenerateSecureRandomPin(int length = 6)
    {
        using (var rng = RandomNumberGenerator.Create())
        {
            byte[] randbytes = new byte[length];
            rng.GetBytes(randbytes);

            char[] pin = new char[length];
            for (int i = 0; i < length; i++)
            {
                pin[i] = (char)('0' + randbytes[i] % 10);
            }

            return new string(pin);
        }
    }
}
