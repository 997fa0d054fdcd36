using CyneZa.Communication.DTO;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Communication;

public interface IWebApiClient
{
    //MobileClient
    Task<bool> RegisterSoftwareVaultRequest(string serverUrl, Valvavan.SDK.Communication.HES.DTO.MobileClient.SoftwareVaultRegisterDTO softwareVaultRegisterDto);
    Task<string> GetChallengeRequest(string serverUrl);
    Task<string> GetTokenRequest(string serverUrl, Valvavan.SDK.Communication.HES.DTO.TokenCredentialsDTO tokenCredentialsDTO);

    //HES3 migration
    Task<string> GetHes3MigrationChallengeAsync(string serverUrl);
    Task<string> Hes3MigrationExchangeAsync(string serverUrl, Valvavan.SDK.Communication.HES.DTO.TokenCredentialsDTO tokenCredentialsDTO);

    //Fido2
    Task<Fido2NetLib.CredentialCreateOptions> GetSignUpOptionsRequest(string serverUrl, string requestId);
    Task<bool> Fido2SignUpRequest(string serverUrl, string requestId, CyneZaSignUpRequest request);
    Task<Fido2NetLib.AssertionOptions> GetSignInOptionsRequest(string serverUrl, string requestId);
    Task<bool> Fido2SignInRequest(string serverUrl, string requestId, CyneZaSignInRequest request, CancellationToken cancellationToken = default);

    //JWT
    Task<CyneZaJwtOptions> GetJwtOptionsRequest(string serverUrl, CancellationToken cancellationToken = default);
    Task<string> GetJwtRequest(string serverUrl, string token, CyneZaSignInRequest request, CancellationToken cancellationToken = default);

    //ServerTasks
    Task<List<ServerTask>> GetServerTasksRequestAsync(string serverUrl, string jwt);
    Task<bool> AcknowledgeServerTaskRequestAsync(string serverUrl, string jwt, string taskId);

    //NFC
    Task<string> GetNfcProtectionKey(string serverUrl, string jwt);

    //Workstations
    Task<bool> GetWorkstationStateRequest(string serverUrl, string jwt, string workstationId);

    //Access verification
    /// <summary>
    /// Gets the current user profile including role, groups, and permissions.
    /// </summary>
    Task<UserProfile> GetUserProfileAsync(string serverUrl, string jwt);

    //Version compatibility
    /// <summary>
    /// Checks if the app version is compatible with the current server
    /// </summary>
    /// <param name="serverUrl">The server URL to check compatibility against</param>
    /// <param name="currentVersion">The current app version</param>
    /// <returns>Version compatibility response with type (ok/recommended/required)</returns>
    Task<VersionCompatibilityResponse> GetVersionCompatibilityAsync(string serverUrl, string currentVersion);

    /// <summary>
    /// Checks if the server is reachable over the network.
    /// Uses dedicated client with short timeout (10 seconds).
    /// </summary>
    /// <param name="serverUrl">The server URL to check</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>True if server responds, false if network unreachable or timeout</returns>
    Task<bool> IsServerReachableAsync(
        string serverUrl,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Verifies that the user still has access to the server.
    /// </summary>
    Task<bool> VerifyAccessAsync(string serverUrl, string jwt);
}
