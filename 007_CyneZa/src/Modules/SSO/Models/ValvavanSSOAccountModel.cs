/*
 * Carries SSO account data for the module. ValvavanSSOAccountModel is built from a
 * ValvavanSSOAccount entity by copying its fields one to one, and ValvavanSSOAccountParameters
 * holds only the identifying fields, without dates or migration flags.
 */
using CyneZa.Infrastructure.Entities;
using System;

namespace CyneZa.Modules.SSO.Models
{
    public class ValvavanSSOAccountModel
    {
        public string Id { get; set; }
        public string? UserId { get; set; }
        public string? UserName { get; set; }
        public string? ServerUrl { get; set; }
        public string? SwVaultId { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastLogonDateTime { get; set; }
        public bool IsMigratedToV4 { get; set; }
        public DateTime? V4MigrationDate { get; set; }

        /// <summary>
        /// Copies each listed entity field, including the nullable V4MigrationDate, into plain
        /// properties; a null entity argument throws NullReferenceException on the first
        /// assignment.
        /// </summary>
        public ValvavanSSOAccountModel(ValvavanSSOAccount valvavanSSOAccount)
        {
            Id = valvavanSSOAccount.Id;
            UserId = valvavanSSOAccount.UserId;
            UserName = valvavanSSOAccount.UserName;
            ServerUrl = valvavanSSOAccount.ServerUrl;
            SwVaultId = valvavanSSOAccount.SwVaultId;
            LastLogonDateTime = valvavanSSOAccount.LastLogonDateTime;
            CreatedDateTime = valvavanSSOAccount.CreatedDateTime;
            IsMigratedToV4 = valvavanSSOAccount.IsMigratedToV4;
            V4MigrationDate = valvavanSSOAccount.V4MigrationDate;
        }
    }

    /// <summary>
    /// Has no constructor, so Id stays null until a caller sets it even though it is declared
    /// non-nullable.
    /// </summary>
    public class ValvavanSSOAccountParameters
    {
        public string Id { get; set; }
        public string? UserId { get; set; }
        public string? UserName { get; set; }
        public string? ServerUrl { get; set; }
        public string? SwVaultId { get; set; }
    }
}
