/*
 * A single synchronous Run method that takes no arguments and returns nothing.
 */
namespace CyneZa.Modules.AppStartup;

public interface IAppClosedTeardown
{
    void Run();
}
