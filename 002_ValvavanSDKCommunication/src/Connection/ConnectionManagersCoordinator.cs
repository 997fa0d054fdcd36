/*
 * Routes connection work across several connection managers, picking the one whose Id equals a
 * ConnectionId's IdProvider. Each manager is registered once, and the coordinator subscribes to
 * its controller events to keep a shared list of live controllers and to re-raise those events to
 * its own subscribers. Two separate locks guard the manager list and the controller list, and both
 * public lists hand out snapshot copies. Connect, DeleteBond, Disconnect and RemoveConnection
 * forward to the matching manager and do nothing when none matches, while Start, Stop and Restart
 * go to every registered manager.
 */
using Valvavan.SDK.Communication.Interfaces;
using Valvavan.SDK.Communication.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Connection
{
    public sealed class ConnectionManagersCoordinator
    {
        /// <summary>
        /// Each read copies the list under its lock, so callers can enumerate the result while
        /// managers or controllers are added or removed.
        /// </summary>
        public IReadOnlyList<IConnectionManager> ActiveManagers { get { lock (_activeManagersLock) return _activeManagers.ToList().AsReadOnly(); } }
        public IReadOnlyCollection<IConnectionController> ConnectionControllers { get { lock (_deviceConnectionsLock) return _connectionControllers.ToList().AsReadOnly(); } }

        readonly List<IConnectionManager> _activeManagers = new List<IConnectionManager>();
        readonly List<IConnectionController> _connectionControllers = new List<IConnectionController>();
        readonly object _activeManagersLock = new object();
        readonly object _deviceConnectionsLock = new object();

        public event EventHandler<ControllerAddedEventArgs> ControllerAdded;
        public event EventHandler<ControllerRemovedEventArgs> ControllerRemoved;
        
        #region Connection Manager

        public void AddConnectionManager(IConnectionManager connectionManager)
        {
            lock (_activeManagersLock)
            {
                // A manager that is already in the list is ignored, so its events are never
                // subscribed twice and each controller is recorded once per event.
                if (_activeManagers.Contains(connectionManager))
                    return;

                _activeManagers.Add(connectionManager);
                connectionManager.ControllerAdded += ConnectionManager_ConnectionAdded;
                connectionManager.ControllerRemoved += ConnectionManager_ConnectionRemoved;
            }
        }

        /// <summary>
        /// Removing an unregistered manager changes nothing: List.Remove returns false, and
        /// unsubscribing a handler that was never attached has no effect.
        /// </summary>
        public void RemoveConnectionManager(IConnectionManager connectionManager)
        {
            lock (_activeManagersLock)
            {
                _activeManagers.Remove(connectionManager);
                connectionManager.ControllerAdded -= ConnectionManager_ConnectionAdded;
                connectionManager.ControllerRemoved -= ConnectionManager_ConnectionRemoved;
            }
        }

        private void ConnectionManager_ConnectionAdded(object sender, ControllerAddedEventArgs e)
        {
            lock (_deviceConnectionsLock)
            {
                _connectionControllers.Add(e.Controller);
                // The event fires while the lock is still held, so the list already holds the new
                // controller when subscribers run, and other threads reading ConnectionControllers
                // wait until the subscribers finish.
                ControllerAdded?.Invoke(sender, e);
            }
        }

        private void ConnectionManager_ConnectionRemoved(object sender, ControllerRemovedEventArgs e)
        {
            lock (_deviceConnectionsLock)
            {
                _connectionControllers.Remove(e.Controller);
                ControllerRemoved?.Invoke(sender, e);
            }
        }

        #endregion

        /// <summary>
        /// Returns null when no manager matches or when neither connection attempt gives a
        /// controller. If the manager returns null and is a BLE manager that supports discovery,
        /// pairing is tried before giving up.
        /// </summary>
        public async Task<IConnectionController> Connect(ConnectionId connectionId)
        {
            IConnectionController controller = null;

            var activeManager = ActiveManagers.FirstOrDefault(m => m.Id == connectionId.IdProvider);

            if (activeManager != null)
            {
                controller = await activeManager.Connect(connectionId);

                if (controller == null)
                {
                    if (activeManager is IBleConnectionManager bleManager)
                    {
                        if (bleManager.SupportsDiscoveryAndDeviceManagement)
                            controller = await bleManager.PairAndConnect(connectionId);
                    }
                }
            }

            // A controller that is not yet Connected is awaited with
            // SdkConfig.ConnectDeviceTimeout and no cancellation before it is returned.
            if (controller != null && controller.State != ConnectionState.Connected)
            {
                await new WaitControllerConnectionProc(controller)
                       .Run(SdkConfig.ConnectDeviceTimeout, CancellationToken.None);
            }

            return controller;
        }

        /// <summary>
        /// Finds the manager from the controller's own connection id; without a match, the call
        /// completes and does nothing.
        /// </summary>
        public async Task DeleteBond(IConnectionController controller)
        {
            var activeManager = ActiveManagers.FirstOrDefault(m => m.Id == controller.Connection.ConnectionId.IdProvider);

            if (activeManager != null)
            {
                await activeManager.DeleteBond(controller);
            }
        }
        /// <summary>
        /// Same lookup as above, but from a connection id, for when no controller is at hand.
        /// </summary>
        public async Task DeleteBond(ConnectionId connectionId)
        {
            var activeManager = ActiveManagers.FirstOrDefault(m => m.Id == connectionId.IdProvider);

            if (activeManager != null)
            {
                await activeManager.DeleteBond(connectionId);
            }
        }

        public async Task Disconnect(IConnectionController controller)
        {
            var activeManager = ActiveManagers.FirstOrDefault(m => m.Id == controller.Connection.ConnectionId.IdProvider);

            if (activeManager != null)
            {
                await activeManager.Disconnect(controller);
            }
        }

        public async Task RemoveConnection(IConnectionController controller)
        {
            var activeManager = ActiveManagers.FirstOrDefault(m => m.Id == controller.Connection.ConnectionId.IdProvider);

            if (activeManager != null)
            {
                await activeManager.RemoveConnection(controller);
            }
        }

        /// <summary>
        /// Runs each manager's Restart in order of registration while holding the manager lock, so
        /// registration changes wait until all have run; Start and Stop below work the same way.
        /// </summary>
        public void Restart()
        {
            lock (_activeManagersLock)
            {
                foreach (var manager in _activeManagers)
                {
                    manager.Restart();
                }
            }
        }

        public void Start()
        {
            lock (_activeManagersLock)
            {
                foreach (var manager in _activeManagers)
                {
                    manager.Start();
                }
            }
        }

        public void Stop()
        {
            lock (_activeManagersLock)
            {
                foreach (var manager in _activeManagers)
                {
                    manager.Stop();
                }
            }
        }
    }
}
