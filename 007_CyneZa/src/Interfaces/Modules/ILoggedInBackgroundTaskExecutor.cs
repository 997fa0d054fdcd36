/*
 * Contract for background work that runs after a user logs in.
 */
using System.Threading.Tasks;

namespace CyneZa.Interfaces.Modules
{
    public interface ILoggedInBackgroundTaskExecutor
    {
        Task ExecuteAsync();
    }
}
