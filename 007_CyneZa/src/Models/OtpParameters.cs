/*
 * Settable set of OTP settings (account, issuer, secret, period, digit count, OtpNet hash mode)
 * with no validation.
 */
using OtpNet;

namespace CyneZa.Models
{
    public class OtpParameters
    {
        public string AccountName { get; set; }
        public string Issuer { get; set; }
        public string Secret { get; set; }
        public int Period { get; set; }
        public byte Digits { get; set; }
        public OtpHashMode HashAlgorithm { get; set; }
    }
}
