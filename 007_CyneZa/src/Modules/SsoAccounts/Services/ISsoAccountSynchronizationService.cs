/*
 * Declares the contract for SSO account synchronization: syncing accounts in bulk, checking access
 * per account, handling server action exceptions and verifying an account before unlock.
 */
using CyneZa.Exceptions;
using CyneZa.Models;
using System;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts.Services
{
    public interface ISsoAccountSynchronizationService
    {
        Task SynchronizeAllAccountsAsync();

        Task<bool> VerifyAccountAccessAsync(string accountId, string serverName = null);

        Task<bool> HandleServerActionExceptionAsync(ServerActionException ex, string accountId);

        /// <summary>
        /// Callers pass one callback for general exceptions and an asynchronous one for
        /// ServerActionException.
        /// </summary>
        Task<OperationResult> VerifyAccountBeforeUnlockAsync(string accountId, string serverUrl, Action<Exception> onError, Func<ServerActionException, Task> onServerActionException);
    }
}
