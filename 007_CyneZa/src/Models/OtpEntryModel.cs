/*
 * Builds an in-memory OTP entry from a stored OtpEntry by copying its fields, with three
 * conversions: a null Issuer becomes an empty string, the stored Secret is passed through
 * CryptoHelper.Decrypt into DecryptedSecret, and the stored HashAlgorithm number is cast to the
 * OtpNet OtpHashMode enum.
 */
using CyneZa.Infrastructure.Entities;
using CyneZa.Security;
using OtpNet;

namespace CyneZa.Models
{
    public class OtpEntryModel
    {
        public string Id { get; set; }
        public string AccountName { get; set; }
        public string Issuer { get; set; }
        public string DecryptedSecret { get; set; }
        public int Period { get; set; }
        public byte Digits { get; set; }
        public OtpHashMode HashAlgorithm { get; set; }
        public DateTime CreationDateTime { get; set; }

        public OtpEntryModel(OtpEntry otpEntry)
        {
            Id = otpEntry.Id;
            AccountName = otpEntry.AccountName;
            Issuer = otpEntry.Issuer ?? string.Empty;
            DecryptedSecret = CryptoHelper.Decrypt(otpEntry.Secret);
            Period = otpEntry.Period;
            Digits = otpEntry.Digits;
            HashAlgorithm = (OtpHashMode)otpEntry.HashAlgorithm;
            CreationDateTime = otpEntry.CreationDateTime;
        }
    }
}
