using System;
using CyneZa.DAL.Interfaces;

namespace CyneZa.DAL.Entities
{
    /// <summary>
    /// A Valvavan SSO account as the file store kept it before the database (read once by the migration).
    /// </summary>
    [Serializable]
    public class ValvavanSSOAccount : IEntity
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string ServerUrl { get; set; }
        public string SwVaultId { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastLogonDateTime { get; set; }
    }
}
