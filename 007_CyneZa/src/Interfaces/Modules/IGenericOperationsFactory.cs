/*
 * Turns arguments into a GenericOperationModel for SSO registration, authorization and deletion,
 * PC passwordless enrollment and unlock, VSC credential deletion, and v3-to-v4 migration, with one
 * factory method per case.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Interfaces.Modules;

public interface IGenericOperationsFactory
{
    GenericOperationModel CreateSSORegistrationModel(string url, string requestId, bool isVeryFirstRegistrationOperation, bool hideBackButton = false);
    /// <summary>
    /// The legacy variant takes user, session, software-vault and OTP-secret values directly,
    /// instead of a server URL and request id.
    /// </summary>
    GenericOperationModel CreateLegacySSORegistrationModel(string serverUrl, string userId, string sessionId, string swVaultId, string otpSecret, string userName, bool isReassigning, bool hideBackButton = false);
    GenericOperationModel CreatePCPasswordlessAuthEnrollModel(SSOAccountModel sSOAccount, string workstationId, string desktopName, string token, string username, string domain, string fullDomain, bool isRenew, string serverUrl, string workstationServerConnectionId);
    /// <summary>
    /// It differs from the enrollment above only in having no fullDomain parameter.
    /// </summary>
    GenericOperationModel CreatePCEntraIdPasswordlessAuthEnrollModel(SSOAccountModel sSOAccount, string workstationId,
        string desktopName, string token, string username, string domain, bool isRenew, string serverUrl, string workstationServerConnectionId);
    GenericOperationModel CreateDeletingVscCredentialsModel(Models.Workstations.VscWsCredentialsModel credentialsModel, string workstationId);
    GenericOperationModel CreateDeletingSSOAccountModel(SSOAccountModel sSOAccountModel);
    GenericOperationModel CreatePCUnlockModel(PCUnlockParams pcUnlockParams);
    GenericOperationModel CreateLegacySSOAuthModel(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount);
    /// <summary>
    /// returnToBrowser defaults to false; IBrowserForegroundService.TryReturnToBrowser is how the
    /// app brings the browser back after an SSO operation.
    /// </summary>
    GenericOperationModel CreateSSOAuthorizationModel(AssertionOptions assertionOptions,
        AuthenticatorFido2Credential authenticatorFido2Credential, string url, string token, bool returnToBrowser = false);
    GenericOperationModel CreateSSOV3ToV4MigrationModel(AssertionOptions assertionOptions, string url, string originalRequestId, ValvavanSSOAccountModel v3Account, bool returnToBrowser = false);
    /// <summary>
    /// It takes the same PCUnlockParams bundle as CreatePCUnlockModel, rather than the assertion
    /// options and URL used by the SSO migration above.
    /// </summary>
    GenericOperationModel CreateSSOV3ToV4MigrationForPcUnlockModel(PCUnlockParams pcUnlockParams);
}
