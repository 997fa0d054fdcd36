using System.Security.Cryptography;
using System.Text;
using CyneZa.Services;
using OtpNet;
using Xunit;

namespace Security.Tests.App
{
    public class OtpCodeTests
    {
        // RFC 4226 appendix D / RFC 6238 appendix B seeds.
        private static readonly byte[] Seed20 = Encoding.ASCII.GetBytes("12345678901234567890");
        private static readonly byte[] Seed32 = Encoding.ASCII.GetBytes("12345678901234567890123456789012");
        private static readonly byte[] Seed64 = Encoding.ASCII.GetBytes("1234567890123456789012345678901234567890123456789012345678901234");

        // RFC 4226 section 5.3: HMAC over the 8-byte big-endian counter, dynamic truncation.
        internal static string Code(byte[] key, OtpHashMode hash, long counter, int digits)
        {
            var message = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian) Array.Reverse(message);
            var h = hash switch
            {
                OtpHashMode.Sha256 => HMACSHA256.HashData(key, message),
                OtpHashMode.Sha512 => HMACSHA512.HashData(key, message),
                _ => HMACSHA1.HashData(key, message),
            };
            var o = h[^1] & 0xf;
            var binary = (h[o] & 0x7f) << 24 | h[o + 1] << 16 | h[o + 2] << 8 | h[o + 3];
            return (binary % (int)Math.Pow(10, digits)).ToString().PadLeft(digits, '0');
        }

        [Fact]
        public void OfflineHotpGivesTheRfc4226Codes()
        {
            var hotp = new Communication.Security.Hotp(Seed20, 6);
            var expected = new[] { "755224", "287082", "359152", "969429", "338314", "254676", "287922", "162583", "399871", "520489" };

            Assert.Equal(expected, Enumerable.Range(0, 10).Select(c => hotp.GenerateCode((uint)c)));
        }

        [Theory]
        [InlineData(OtpHashMode.Sha256, 30, 8, "46119246")]
        [InlineData(OtpHashMode.Sha512, 60, 6, "90693936")]
        public void TotpCodeIsTheRfc6238CodeOfTheCurrentStep(OtpHashMode hash, int period, byte digits, string rfcCodeAt59s)
        {
            var seed = hash == OtpHashMode.Sha256 ? Seed32 : Seed64;
            // The reference gives the RFC 6238 appendix B code at T = 59 s.
            Assert.Equal(rfcCodeAt59s, Code(seed, hash, 59 / 30, 8));

            string expected, actual;
            long step;
            do
            {
                step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / period;
                expected = Code(seed, hash, step, digits);
                actual = new OtpCodeProviderService().GetOtpCode(Base32Encoding.ToString(seed), period, hash, digits);
            }
            while (step != DateTimeOffset.UtcNow.ToUnixTimeSeconds() / period);

            Assert.Equal(expected, actual);
        }
    }
}
