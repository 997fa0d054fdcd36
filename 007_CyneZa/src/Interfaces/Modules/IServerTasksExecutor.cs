/*
 * Runs server tasks for one server URL or for one SSO account id, with the info notification
 * optional.
 */
namespace CyneZa.Interfaces.Modules;

public interface IServerTasksExecutor
{
    Task ExecuteServerTasksForServerAsync(bool showInfoNotification, string serverUrl);
    Task ExecuteServerTasksForSingleAccountAsync(bool showInfoNotification, string ssoAccountId);
}
