using CyneZa.Modules.SSO.Models;
using CyneZa.Models.Workstations;
using System.Collections.Generic;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Represents parameters for provisioning SSO account linking to a workstation.
    /// </summary>
    /// <param name="SSOAccountModels">
    /// The list of SSO account models to link to the workstation. Must not be <see langword="null"/> or empty.
    /// </param>
    /// <param name="WorkstationId">
    /// The unique identifier of the workstation. Must not be <see langword="null"/> or empty.
    /// </param>
    /// <param name="WorkstationName">
    /// The name of the desktop associated with the workstation. Must not be <see langword="null"/> or empty.
    /// </param>
    /// <param name="Username">
    /// The username associated with the SSO account.
    /// </param>
    /// <param name="Domain">
    /// The domain associated with the SSO account (legacy)
    /// </param>
    /// <param name="AccountType">
    /// The type of the account being linked.
    /// </param>
    /// <param name="ServerUrl">
    /// The URL of the server used for SSO account linking. Can be <see langword="null"/> if not applicable.
    /// </param>
    /// <param name="ConnectionId">
    /// The connection identifier for the workstation server. Can be <see langword="null"/> if not applicable.
    /// </param>
    public record SSOAccountLinkingToWorkstationPCParams(
        List<SSOAccountModel> SSOAccountModels,
        string WorkstationId,
        string WorkstationName,
        string Username,
        string Domain,
        AccountType AccountType,
        string ServerUrl,
        string ConnectionId);
}
