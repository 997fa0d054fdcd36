/*
 * Declares starting background server initialization and ensuring it for a nullable SSO account
 * id.
 */
using System.Threading.Tasks;

namespace CyneZa.Modules.AppStartup;

public interface IServerInitializationCoordinator
{
    Task StartBackgroundInitializationAsync();
    Task<bool> EnsureInitializedAsync(string? ssoAccountId);
}
