using OtpNet;

namespace Communication.Security
{
    /// <summary>
    /// Counter-based one-time codes (RFC 4226, HMAC-SHA1) for the offline passwords.
    /// </summary>
    public class Hotp
    {
        private readonly OtpNet.Hotp _hotp;

        public Hotp(byte[] secret, byte codeLength)
        {
            _hotp = new OtpNet.Hotp(secret, OtpHashMode.Sha1, codeLength);
        }

        public string GenerateCode(uint counter)
        {
            return _hotp.ComputeHOTP(counter);
        }

        public static byte[] GenerateSecret(int length)
        {
            return KeyGeneration.GenerateRandomKey(length);
        }
    }
}
