/*
 * Declares starting background initialization, awaiting initialization for an SSO account id, and
 * a synchronous session reset.
 */
namespace CyneZa.Modules.AppStartup;

public interface IServerInitializationCoordinator
{
    Task StartBackgroundInitializationAsync();
    Task<bool> EnsureInitializedAsync(string ssoAccountId);
    void ResetSessionState();
}
