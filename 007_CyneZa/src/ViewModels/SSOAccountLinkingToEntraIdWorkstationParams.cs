using CyneZa.Modules.SSO.Models;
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
    /// <param name="DesktopName">
    /// The name of the desktop associated with the workstation. Must not be <see langword="null"/> or empty.
    /// </param>
    /// <param name="Token">
    /// The authentication token used for SSO account linking.
    /// </param>
    /// <param name="Username">
    /// The username associated with the SSO account.
    /// </param>
    /// <param name="Domain">
    /// The domain associated with the SSO account.
    /// </param>
    /// <param name="IsRenew">
    /// Indicates whether the existing SSO account linking should be renewed.
    /// </param>
    /// <param name="ServerUrl">
    /// The URL of the server used for SSO account linking. Can be <see langword="null"/> if not applicable.
    /// </param>
    /// <param name="WorkstationServerConnectionId">
    /// The connection identifier for the workstation server. Can be <see langword="null"/> if not applicable.
    /// </param>
    public record SSOAccountLinkingToEntraIdWorkstationParams(
        List<SSOAccountModel> SSOAccountModels,
        string WorkstationId,
        string DesktopName,
        string Token,
        string Username,
        string Domain,
        bool IsRenew,
        string ServerUrl,
        string WorkstationServerConnectionId);
}
