/*
 * Holds flat data for one SSO account, with flags marking whether it is a Valvavan SSO account or
 * a legacy one, and carries no constructor or logic.
 */
using CyneZa.Infrastructure.Entities;
using System;

namespace CyneZa.Modules.SSO.Models
{
    public class SSOAccountModel
    {
        public string Id { get; set; }
        public string? ServerName { get; set; }
        public string? UserName { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastLogonDateTime { get; set; }
        public bool IsValvavanSSOAccount { get; set; }
        public bool IsLegacyAccount { get; set; }
    }
}
