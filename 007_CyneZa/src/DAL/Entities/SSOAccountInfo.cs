/*
 * An SSO login record with server URL, user name, logon times and a FIDO2 flag. It is not an
 * IEntity. Account and VscAuthCredentials hold an SSOAccountId string.
 */
using System;

namespace CyneZa.DAL.Entities
{
    public class SSOAccountInfo
    {
        public string Id { get; set; }
        public string ServerUrl { get; set; }
        public string DisplayUserName { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastLogonDateTime { get; set; }
        public bool IsFido2Based { get; set; }
    }
}
