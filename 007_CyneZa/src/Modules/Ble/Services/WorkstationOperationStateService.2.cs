/*
 * Tracks, for each workstation id, the set of credential ids with an operation in progress,
 * guarded by a single lock. BeginOperation adds a pair and returns a scope whose Dispose removes
 * it. StateChanged is raised only when a pair actually turns busy or idle, and always after the
 * lock is released. Empty ids get a scope that does nothing and are never reported as busy.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyneZa.Modules.Ble.Services
{
    public sealed class WorkstationOperationStateService : IWorkstationOperationStateService
    {
        private readonly object _sync = new object();
        /// <summary>
        /// Ids are compared ordinally. A workstation's entry is removed when its set becomes empty,
        /// so an existing key always has at least one busy credential.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _busyCredentialsByWorkstation = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

        /// <summary>
        /// Raised on the thread that calls BeginOperation or disposes the scope.
        /// </summary>
        public event EventHandler<WorkstationOperationStateChangedEventArgs> StateChanged;

        public IDisposable BeginOperation(string workstationId, string credentialId)
        {
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            {
                // No state changes and no event is raised for an empty id.
                return EmptyScope.Instance;
            }

            bool becameBusy;
            lock (_sync)
            {
                if (!_busyCredentialsByWorkstation.TryGetValue(workstationId, out var busyCredentials))
                {
                    busyCredentials = new HashSet<string>(StringComparer.Ordinal);
                    _busyCredentialsByWorkstation[workstationId] = busyCredentials;
                }

                // Add returns false for a pair that is already busy. A second BeginOperation then
                // raises no event but still returns a real scope, and there is no reference count.
                // For example, with scopes A and B open for the same pair, disposing A makes the
                // pair idle while B is still open.
                becameBusy = busyCredentials.Add(credentialId);
            }

            if (becameBusy)
            {
                // The event is raised after _sync is released, so handlers can query this service
                // without holding the lock.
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
                return _busyCredentialsByWorkstation.TryGetValue(workstationId, out var busyCredentials) &&
                    busyCredentials.Contains(credentialId);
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
                // Any busy credential on the workstation makes it busy.
                return _busyCredentialsByWorkstation.TryGetValue(workstationId, out var busyCredentials) &&
                    busyCredentials.Count > 0;
            }
        }

        private void EndOperation(string workstationId, string credentialId)
        {
            bool becameIdle;
            lock (_sync)
            {
                if (!_busyCredentialsByWorkstation.TryGetValue(workstationId, out var busyCredentials))
                {
                    // A workstation that is already idle needs no change and raises no event.
                    return;
                }

                // False if the credential was already removed, for example by an earlier scope for
                // the same pair, and then no idle event is raised.
                becameIdle = busyCredentials.Remove(credentialId);
                if (busyCredentials.Count == 0)
                {
                    _busyCredentialsByWorkstation.Remove(workstationId);
                }
            }

            if (becameIdle)
            {
                RaiseStateChanged(workstationId, credentialId, false);
            }
        }

        private void RaiseStateChanged(string workstationId, string credentialId, bool isBusy)
        {
            StateChanged?.Invoke(this, new WorkstationOperationStateChangedEventArgs(workstationId, credentialId, isBusy));
        }

        private sealed class OperationScope : IDisposable
        {
            private readonly WorkstationOperationStateService _owner;
            private readonly string _workstationId;
            private readonly string _credentialId;
            /// <summary>
            /// Stored as an int so Interlocked can read and set it atomically.
            /// </summary>
            private int _disposed;

            public OperationScope(WorkstationOperationStateService owner, string workstationId, string credentialId)
            {
                _owner = owner;
                _workstationId = workstationId;
                _credentialId = credentialId;
            }

            public void Dispose()
            {
                // Exchange lets only the first Dispose end the operation, even when several
                // threads dispose the scope at once.
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                {
                    _owner.EndOperation(_workstationId, _credentialId);
                }
            }
        }

        private sealed class EmptyScope : IDisposable
        {
            /// <summary>
            /// One shared instance is handed out for empty ids; disposing it has no effect.
            /// </summary>
            public static readonly EmptyScope Instance = new EmptyScope();

            public void Dispose()
            {
            }
        }
    }
}
