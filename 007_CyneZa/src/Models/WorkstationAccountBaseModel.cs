/*
 * Shared state for a workstation account: ids, workstation, user, server and timestamps.
 * Subclasses decide how the login is displayed. The class derives from ViewModelBase, so
 * subclasses can raise change notifications.
 */
using CyneZa.ViewModels;
using System;

namespace CyneZa.Models
{
    public abstract class WorkstationAccountBaseModel : ViewModelBase
    {
        public string Id { get; set; }
        public string WorkstationId { get; set; }
        public string DesktopName { get; set; }
        public string UserName { get; set; }
        public string ServerUrl { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastModifiedPasswordDateTime { get; set; }
        public abstract string DisplayLogin { get; }

        /// <summary>
        /// Computed from the runtime type, so it has no setter and is true only for
        /// PasswordBasedAccountModel instances.
        /// </summary>
        public bool IsPasswordBased { get => this is PasswordBasedAccountModel; }
        public bool IsRoamingAccount { get; set; }

        public bool IsCloudServer { get; set; }

        public string SSOAccountId { get; set; }
    }
}
