using CyneZa.Exceptions;
using CyneZa.Models;

namespace CyneZa.Modules.SSO.Services
{
    /// <summary>
    /// Handles synchronization of SSO accounts with the server.
    /// </summary>
    public interface ISSOAccountSynchronizationService
    {
        /// <summary>
        /// Fetches updated account data from the server 
        /// and updates the local database.
        /// </summary>
        Task SynchronizeAllAccountsAsync();

        /// <summary>
        /// Verifies that the current account still exists on the server and the device has access.
        /// </summary>
        Task<bool> VerifyAccountAccessAsync(string accountId, string serverName = null);

        /// <summary>
        /// Handles ServerActionException from VerifyAccountAccessAsync.
        /// </summary>
        /// <returns>True if the account was deleted (flow should stop), false otherwise.</returns>
        Task<bool> HandleServerActionExceptionAsync(ServerActionException ex, string accountId);

        Task<OperationResult> VerifyAccountBeforeUnlockAsync(
            string accountId,
            string serverUrl,
            Action<Exception> onError,
            Func<ServerActionException, Task> onServerActionException);
    }
}
