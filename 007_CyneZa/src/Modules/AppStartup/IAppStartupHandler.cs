/*
 * Declares app startup and deep-link handling: three methods take an isResume flag, two take a
 * URL, and IsStopped exposes a read-only stopped state.
 */
namespace CyneZa.Modules.AppStartup;

public interface IAppStartupHandler
{
    bool IsStopped { get; }

    Task HandleStartup(bool isResume);
    Task CompleteStartupAsync(bool isResume);
    Task HandleDeepLink(bool isResume);
    Task StartWorkflowFromTakenLink(string url);
    Task<bool> HandleDeepLinkForNotRegisteredUser(string url);
}
