/*
 * A serializable workstation account record: login, account type, password, roaming flag, creation
 * and password-change times, and server details. It points to an SSO account through SSOAccountId.
 * Because it implements IEntity, FileManager<T> can store it and find it by Id.
 */
using System;
using CyneZa.DAL.Interfaces;
using CyneZa.Models.Workstations;

namespace CyneZa.DAL.Entities
{
    [Serializable]
    public class Account : IEntity
    {
        public string Id { get; set; }
        public string WorkstationId { get; set; }        
        public string DesktopName { get; set; }
        public string Login { get; set; }
        public AccountType Type { get; set; }
        public string Password { get; set; }
        public bool IsRoamingAccount { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastModifiedPasswordDateTime { get; set; }
        public string ServerUrl { get; set; }
        public bool IsCloudServer { get; set; }
        public string SSOAccountId { get; set; }
    }
}
