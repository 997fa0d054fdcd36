/*
 * Keeps the list of devices for each live connection. When the coordinator reports a new
 * controller, it builds a CommandQueue and a main device on channel 1. When that controller goes
 * away, it removes every device on the queue. Extra channel devices and remote proxies share the
 * queue of an existing device. Changes to each queue's ObservableCollection become DeviceAdded and
 * DeviceRemoved events, and a removal also unsubscribes and shuts the device down. Every read and
 * write of the dictionary happens under _devicesLock, and connection operations are passed on to
 * the coordinator.
 */
using Valvavan.SDK.Communication.Connection;
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Device.Exchange;
using Valvavan.SDK.Communication.Interfaces;
using Valvavan.SDK.Communication.Logging;
using Valvavan.SDK.Communication.Proximity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Device
{
    /// <summary>
    /// Carries no data; the handler finds the affected device through the sender.
    /// </summary>
    public class DeviceInstanceInvalidatedEventArgs : EventArgs
    {
        public DeviceInstanceInvalidatedEventArgs()
            : base() { }
    }
    public sealed class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }
    public sealed class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }
    public sealed class DeviceManager : IDeviceManager
    {
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

        /// <summary>
        /// Builds a new snapshot list under the lock, so callers can enumerate it while devices are
        /// added or removed. Devices of one queue keep their insertion order with the main channel
        /// first, but the order of the queues follows the dictionary.
        /// </summary>
        public IReadOnlyList<IDevice> Devices
        {
            get
            {
                lock (_devicesLock)
                {
                    List<IDevice> devices = new List<IDevice>();
                    foreach (ObservableCollection<IDevice> collection in _devicesDictionary.Values)
                    {
                        devices.AddRange(collection);
                    }

                    return devices.AsReadOnly();
                }
            }
        }

        readonly Logger _log;
        readonly ConnectionManagersCoordinator _coordinator;
        /// <summary>
        /// Maps each connection's CommandQueue to the devices that share it. Index 0 holds the
        /// channel 1 device created when the connection appeared, and extra channels are appended
        /// after it.
        /// </summary>
        readonly Dictionary<CommandQueue, ObservableCollection<IDevice>> _devicesDictionary = new Dictionary<CommandQueue, ObservableCollection<IDevice>>();
        readonly object _devicesLock = new object();

        public DeviceManager(ConnectionManagersCoordinator managersCoodrinator, ILog log)
        {
            _log = new Logger(nameof(DeviceManager), log);

            _coordinator = managersCoodrinator;
            _coordinator.ControllerAdded += ConnectionManager_ConnectionAdded;
            _coordinator.ControllerRemoved += ConnectionManager_ConnectionRemoved;
        }

        void ConnectionManager_ConnectionAdded(object sender, ControllerAddedEventArgs e)
        {
            lock (_devicesLock)
            {
                // A controller that already has a queue is ignored, so a repeated ControllerAdded
                // does not create a second main device.
                if (TryFindQueueByController(e.Controller) == null)
                {
                    _log.WriteLine($"Connection added ({e.Controller.Id}), constructing device", LogErrorSeverity.Information);

                    CommandQueue queue = new CommandQueue(e.Controller, _log.Log);
                    Device device = new Device(queue, 1, _log.Log);

                    // The collection handler is attached before the Add so that adding the main
                    // device raises DeviceAdded. As a result, DeviceAdded handlers run while
                    // _devicesLock is held.
                    _devicesDictionary[queue] = new ObservableCollection<IDevice>();
                    _devicesDictionary[queue].CollectionChanged += CommandQueue_DevicesCollectionChanged;
                    _devicesDictionary[queue].Add(device);

                    // Subscribe for event handling
                    device.DeviceInstanceInvalidated += Device_OnDeviceInstanceInvalidated;
                    device.Connected += Device_OnConnected;

                    // If the device is connected at the moment we should initialize it. Otherwise, it's initialization
                    // will be managed in Device_OnConnected() event handler
                    if (device.IsConnected)
                    {
                        // Runs on the thread pool so that initialization is not awaited inside the
                        // lock.
                        Task.Run(device.VerifyAndInitialize);
                    }
                }
            }
        }

        /// <summary>
        /// Only asks the coordinator to disconnect the device's connection; the device is not
        /// removed from the dictionary here.
        /// </summary>
        async void Device_OnDeviceInstanceInvalidated(object sender, DeviceInstanceInvalidatedEventArgs e)
        {
            var device = sender as IDevice;

            // The connection is no longer avaliable and has to be deleted
            await _coordinator.Disconnect(device.DeviceConnection);
        }

        async void Device_OnConnected(object sender, EventArgs e)
        {
            var device = sender as IDevice;

            // On iOS the device becomes connected after is added to device manager. 
            // Need to check if the device is Uninitialized and send Sync command if needed
            await device.VerifyAndInitialize();
        }

        /// <summary>
        /// Turns queue collection changes into manager events. On a removal it detaches its own
        /// subscriptions, awaits Shutdown and only then raises DeviceRemoved. Because it is async
        /// void, the caller's RemoveAt can return at that await, so DeviceRemoved may fire after
        /// the lock is released. Reset, Replace and Move actions are ignored.
        /// </summary>
        async void CommandQueue_DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    IDevice device = item as IDevice;
                        
                    if (device != null)
                    {
                        DeviceAdded?.Invoke(this, new DeviceAddedEventArgs(device));
                    }
                }

            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    IDevice device = item as IDevice;

                    if (device != null)
                    {
                        device.DeviceInstanceInvalidated -= Device_OnDeviceInstanceInvalidated;
                        device.Connected -= Device_OnConnected;

                        await device.Shutdown();

                        DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs(device));
                    }
                }
            }
        }

        void ConnectionManager_ConnectionRemoved(object sender, ControllerRemovedEventArgs e)
        {
            lock (_devicesLock)
            {
                CommandQueue queue = TryFindQueueByController(e.Controller);
                if (queue != null)
                {
                    _log.WriteLine($"Connection removed ({e.Controller.Id}), removing devices", LogErrorSeverity.Information);

                    // Remove devices in reverse order. The device on the main channel should be removed last
                    for (int i = _devicesDictionary[queue].Count - 1; i >= 0; i--)
                    {
                        _devicesDictionary[queue].RemoveAt(i);
                    }
                    
                    _devicesDictionary[queue].CollectionChanged -= CommandQueue_DevicesCollectionChanged;
                    _devicesDictionary.Remove(queue);
                }
            }
        }

        /// <summary>
        /// Linear search over all queues; callers hold _devicesLock. It never returns null, because
        /// an unknown device throws DeviceNotFound.
        /// </summary>
        CommandQueue FindQueueByDevice(IDevice device)
        {
            foreach (CommandQueue queue in _devicesDictionary.Keys)
            {
                if (_devicesDictionary[queue].Contains(device))
                {
                    return queue;
                }
            }

            throw new ValvavanException(ValvavanErrorCode.DeviceNotFound);
        }

        /// <summary>
        /// Compares the queue's connection with the controller by reference, and returns null when
        /// no queue exists for that controller.
        /// </summary>
        CommandQueue TryFindQueueByController(IConnectionController controller)
        {
            foreach (CommandQueue queue in _devicesDictionary.Keys)
            {
                if (queue.DeviceConnection == controller)
                {
                    return queue;
                }
            }

            return null;
        }

        IDevice TryFindDeviceByController(IConnectionController controller)
        {
            CommandQueue queue = TryFindQueueByController(controller);
            if (queue != null)
            {
                // The first entry is the main channel device, or null if the collection is empty.
                return _devicesDictionary[queue].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Offers channels 2, 3, 5 and 6, minus those used by any device with the same serial
        /// number across all queues. For example, with devices on channels 1 and 3 for that serial,
        /// the result is 2, 5, 6. It reads the Devices snapshot, so the answer can be outdated by
        /// the time a channel is added.
        /// </summary>
        public IEnumerable<byte> GetAvailableChannels(IDevice device)
        {
            List<byte> channels = new List<byte>() { 1, 2, 3, 4, 5, 6 };

            IEnumerable<IDevice> devicesWithSameSerial = Devices.Where(d => d.SerialNo == device.SerialNo);

            // Channel 1 is only for direct connection
            // channel 4 is reserved for ddp
            // Remove unsupported channels
            channels.Remove(1);
            channels.Remove(4);

            // Filter out channels that we already in use
            IEnumerable<byte> channelsInUse = devicesWithSameSerial.Select(d => d.ChannelNo);
            channels.RemoveAll(c => channelsInUse.Contains(c));

            return channels;
        }

        public IDevice AddDeviceChannel(IDevice device, byte channel)
        {
            _log.WriteLine($"Add channel ({device.Id}, c: {channel})", LogErrorSeverity.Information);

            lock (_devicesLock)
            {
                CommandQueue queue = FindQueueByDevice(device);
                
                // A channel number may appear only once per queue; the number is not checked
                // against GetAvailableChannels.
                if (_devicesDictionary[queue].FirstOrDefault(d => d.ChannelNo == channel) != null)
                {
                    throw new ValvavanException(ValvavanErrorCode.ChannelAlreadyExists);
                }

                // The new device receives the channel 1 device as IDeviceCommands. This is null if
                // no such device exists or if it does not implement that interface.
                IDevice availableMainChannelDevice = _devicesDictionary[queue].FirstOrDefault(d => d.ChannelNo == 1);

                Device newChannelDevice = new Device(queue, channel, availableMainChannelDevice as IDeviceCommands, _log.Log);

                // Raises DeviceAdded through the collection handler while the lock is still held.
                _devicesDictionary[queue].Add(newChannelDevice);

                return newChannelDevice;
            }
        }

        public IRemoteDeviceProxy AddDeviceChannelProxy(IRemoteDeviceProxy deviceProxy, IDevice device, byte channel)
        {
            _log.WriteLine($"Add channel proxy ({device.Id}, c: {channel})", LogErrorSeverity.Information);

            lock (_devicesLock)
            {
                CommandQueue queue = FindQueueByDevice(device);

                if (_devicesDictionary[queue].FirstOrDefault(d => d.ChannelNo == channel) != null)
                {
                    throw new ValvavanException(ValvavanErrorCode.ChannelAlreadyExists);
                }

                // The proxy is bound to the shared queue and channel before it enters the
                // collection and DeviceAdded is raised.
                deviceProxy.Initialize(queue, channel);

                _devicesDictionary[queue].Add(deviceProxy);

                return deviceProxy;
            }
        }

        public void RemoveDeviceChannel(IDevice device)
        {
            _log.WriteLine($"Remove channel ({device.Id}, c: {device.ChannelNo})", LogErrorSeverity.Information);

            // The channel 1 device owns the queue and is removed only together with its
            // connection, in ConnectionManager_ConnectionRemoved.
            if (device.ChannelNo == 1)
            {
                throw new ArgumentException("Device on the main channel can only be removed by removing connection");
            }

            lock (_devicesLock)
            {
                try
                {
                    CommandQueue queue = FindQueueByDevice(device);

                    if (queue != null)
                    {
                        // The removal triggers unsubscription, Shutdown and DeviceRemoved through
                        // the collection handler.
                        _devicesDictionary[queue].Remove(device);
                    }
                }
                catch (ValvavanException ex) when (ex.ErrorCode == ValvavanErrorCode.DeviceNotFound)
                {
                    // The device is already removed
                }
            }
        }

        public async Task<IDevice> Connect(ConnectionId connectionId)
        {
            _log.WriteLine($"Connect by id ({connectionId.Id}, provider: {connectionId.IdProvider})", LogErrorSeverity.Information);

            // The connect call is awaited outside the lock. The device is then looked up by
            // controller, so the result is null if the controller is null or no queue is
            // registered for it yet.
            IConnectionController controller = await _coordinator.Connect(connectionId);
            lock (_devicesLock)
            {
                return controller != null ? TryFindDeviceByController(controller) : null;
            }
        }

        /// <summary>
        /// Disconnect, RemoveConnection and both DeleteBond overloads only log and then pass the
        /// call to the coordinator.
        /// </summary>
        public Task Disconnect(IConnectionController connection)
        {
            _log.WriteLine($"Disconnect (ctr: {connection.Name})", LogErrorSeverity.Information);
            return _coordinator.Disconnect(connection);
        }

        public Task RemoveConnection(IConnectionController connection)
        {
            _log.WriteLine($"Remove connection (ctr: {connection.Name})", LogErrorSeverity.Information);
            return _coordinator.RemoveConnection(connection);
        }

        public Task DeleteBond(IConnectionController connection)
        {
            _log.WriteLine($"Delete bond (ctr: {connection.Name})", LogErrorSeverity.Information);
            return _coordinator.DeleteBond(connection);
        }

        public Task DeleteBond(ConnectionId connectionId)
        {
            _log.WriteLine($"Delete bond by id ({connectionId})", LogErrorSeverity.Information);
            return _coordinator.DeleteBond(connectionId);
        }
    }
}
