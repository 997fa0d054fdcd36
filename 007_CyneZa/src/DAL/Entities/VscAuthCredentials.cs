/*
 * A serializable IEntity that stores a virtual smart card's logon data for one workstation
 * desktop. It holds the user and domain names, a PIN and an HOTP secret with its counter and
 * limits, plus server details and a link to an SSO account.
 */
using System;
using CyneZa.DAL.Interfaces;

namespace CyneZa.DAL.Entities
{
    [Serializable]
    public class VscAuthCredentials : IEntity
    {
        public string Id { get; set; }
        public string WorkstationId { get; set; }
        public string DesktopName { get; set; }
        public string VscName { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string FullDomain { get; set; }
        public string Pin { get; set; }
        /// <summary>
        /// The HOTP secret is kept as raw bytes, whereas OtpEntry keeps its secret as a string.
        /// Counter and HotpMaxCounts are unsigned, so neither can go negative.
        /// </summary>
        public byte[] HotpSecret { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastLogonDateTime { get; set; }
        public char OfflineId { get; set; }
        public uint Counter { get; set; }
        public uint HotpMaxCounts { get; set; }
        public byte OtpCodeLength { get; set; }
        public string ServerUrl { get; set; }
        public bool IsCloudServer { get; set; }
        public string SSOAccountId { get; set; }
    }
}
