/*
 * Tracks which credentials have an operation in progress on which workstation, and raises
 * StateChanged when a credential becomes busy or idle. BeginOperation records the credential under
 * a lock and returns a scope; disposing the scope calls EndOperation. EndOperation removes the
 * credential and drops the workstation entry once no credentials remain. Events are raised outside
 * the lock and only when the set actually changed. As a result, a second BeginOperation for the
 * same pair raises nothing, and whichever of its scopes is disposed first ends the busy state for
 * both.
 */
using System;
using System.Collections.Generic;

namespace CyneZa.Modules.Ble.Services
{
    public sealed class WorkstationOperationStateService : IWorkstationOperationStateService
    {
        /// <summary>
        /// Guards the dictionary and its sets; StateChanged handlers are always invoked after this
        /// lock is released.
        /// </summary>
        private readonly object _sync = new object();

        // workstation id -> credential ids, so a manual credential and the primary can
        // be "in progress" on the same workstation at the same time without cancelling each other.
        private readonly Dictionary<string, HashSet<string>> _busyCredentialsByWorkstation =
            new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

        public event EventHandler<WorkstationOperationStateChangedEventArgs> StateChanged;

        public IDisposable BeginOperation(string workstationId, string credentialId)
        {
            // Empty ids get a shared scope whose Dispose does nothing, so no state is recorded and
            // no event fires.
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            {
                return EmptyScope.Instance;
            }

            var wasEmpty = false;
            lock (_sync)
            {
                if (!_busyCredentialsByWorkstation.TryGetValue(workstationId, out var credentialIds))
                {
                    credentialIds = new HashSet<string>(StringComparer.Ordinal);
                    _busyCredentialsByWorkstation[workstationId] = credentialIds;
                }

                // Add returns false when the pair is already busy. In that case no event is
                // raised, yet a new scope is still returned, and disposing it later can end the
                // earlier operation.
                wasEmpty = credentialIds.Add(credentialId);
            }

            if (wasEmpty)
            {
                RaiseStateChanged(workstationId, credentialId, true);
            }

            return new OperationScope(this, workstationId, credentialId);
        }

        public bool IsCredentialBusy(string workstationId, string credentialId)
        {
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            {
                return false;
            }

            lock (_sync)
            {
                return _busyCredentialsByWorkstation.TryGetValue(workstationId, out var credentialIds)
                       && credentialIds.Contains(credentialId);
            }
        }

        public bool IsWorkstationBusy(string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId))
            {
                return false;
            }

            lock (_sync)
            {
                return _busyCredentialsByWorkstation.TryGetValue(workstationId, out var credentialIds)
                       && credentialIds.Count > 0;
            }
        }

        private void EndOperation(string workstationId, string credentialId)
        {
            var wasRemoved = false;
            lock (_sync)
            {
                // An unknown workstation means there is nothing to end, so no event is raised.
                if (!_busyCredentialsByWorkstation.TryGetValue(workstationId, out var credentialIds))
                {
                    return;
                }

                wasRemoved = credentialIds.Remove(credentialId);
                // Dropping the workstation key with its last credential keeps the map free of
                // empty sets, so idle workstations do not pile up.
                if (credentialIds.Count == 0)
                {
                    _busyCredentialsByWorkstation.Remove(workstationId);
                }
            }

            if (wasRemoved)
            {
                RaiseStateChanged(workstationId, credentialId, false);
            }
        }

        private void RaiseStateChanged(string workstationId, string credentialId, bool isBusy)
        {
            // Handlers run synchronously on whichever thread began or disposed the scope.
            StateChanged?.Invoke(this, new WorkstationOperationStateChangedEventArgs(workstationId, credentialId, isBusy));
        }

        private sealed class OperationScope : IDisposable
        {
            private readonly WorkstationOperationStateService _owner;
            private readonly string _workstationId;
            private readonly string _credentialId;
            private int _disposed;

            public OperationScope(WorkstationOperationStateService owner, string workstationId, string credentialId)
            {
                _owner = owner;
                _workstationId = workstationId;
                _credentialId = credentialId;
            }

            public void Dispose()
            {
                // Interlocked.Exchange lets only the first Dispose of a scope end the operation,
                // even if it is disposed twice or from two threads at once.
                if (System.Threading.Interlocked.Exchange(ref _disposed, 1) == 0)
                {
                    _owner.EndOperation(_workstationId, _credentialId);
                }
            }
        }

        private sealed class EmptyScope : IDisposable
        {
            /// <summary>
            /// One instance serves every scope returned for empty ids.
            /// </summary>
            public static readonly EmptyScope Instance = new EmptyScope();

            public void Dispose()
            {
            }
        }
    }
}
