/*
 * Declares an awaitable startup task and a void starter for background server initialization.
 */
namespace CyneZa.Modules.AppStartup;

public interface IAppStartupBackgroundTaskExecutor
{
    Task ExecuteAsync();
    void StartBackgroundServerInitialization();
}
