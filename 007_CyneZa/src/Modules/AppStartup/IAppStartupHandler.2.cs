/*
 * Declares startup, completion and deep-link handling, the first three taking an isResume flag,
 * plus a bool-returning URL handler.
 */
namespace CyneZa.Modules.AppStartup;

public interface IAppStartupHandler
{
    Task HandleStartup(bool isResume);
    Task CompleteStartupAsync(bool isResume);
    Task HandleDeepLink(bool isResume);
    Task<bool> HandleDeepLinkForNotRegisteredUser(string url);
}
