/*
 * A serializable IEntity holding one OTP generator's parameters. These are the secret as a string,
 * period, digit count and OtpNet hash mode, together with the account name, issuer and creation
 * time.
 */
using System;
using CyneZa.DAL.Interfaces;
using OtpNet;

namespace CyneZa.DAL.Entities
{
    [Serializable]
    public class OtpEntry : IEntity
    {
        public string Id { get; set; }
        public string AccountName { get; set; }
        public string Issuer { get; set; }
        public string Secret { get; set; }
        public int Period { get; set; }
        public byte Digits { get; set; }
        public OtpHashMode HashAlgorithm { get; set; }
        public DateTime CreationDateTime { get; set; }
    }
}
