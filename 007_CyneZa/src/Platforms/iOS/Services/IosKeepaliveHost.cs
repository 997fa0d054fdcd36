/*
 * Supplies iOS background-task keepalive and a text summary of device conditions. The constructor
 * subscribes to notification-center events. Thermal and power changes are only logged, memory
 * warnings are counted with their time, and activate and background events set a volatile active
 * flag. BeginBackgroundTask reads that flag and returns a disposable wrapper around a UIKit
 * background task only while the flag is false and the system granted an id. The wrapper ends its
 * task at most once, whether the caller disposes it or the system expires it.
 */
using System;
using System.Threading;
using Foundation;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using UIKit;

namespace CyneZa.Platforms.iOS.Services;

public sealed class IosKeepaliveHost : IKeepaliveHost
{
    readonly ILogger<IosKeepaliveHost> _logger;

    readonly NSObject _thermalObserver;
    readonly NSObject _powerObserver;
    readonly NSObject _memoryObserver;
    readonly NSObject _activeObserver;
    readonly NSObject _backgroundObserver;

    // The memory warnings stay on record for DescribeConditions.
    int _memoryWarnings;
    /// <summary>
    /// This value only matters once _memoryWarnings is above zero; DescribeConditions reads both
    /// fields together under _sync.
    /// </summary>
    DateTime _lastMemoryWarningAt;

    // Set on the UI thread, read wherever BeginBackgroundTask is called. No task is started while the
    // app is active.
    volatile bool _isActive;

    /// <summary>
    /// Guards the warning count and its timestamp, so a reader never sees one updated without the
    /// other.
    /// </summary>
    readonly object _sync = new object();

    public IosKeepaliveHost(ILogger<IosKeepaliveHost> logger)
    {
        _logger = logger;
        var center = NSNotificationCenter.DefaultCenter;

        _thermalObserver = center.AddObserver(
            NSProcessInfo.ThermalStateDidChangeNotification,
            _ => _logger.LogInformation("Thermal state changed to {ThermalState}", NSProcessInfo.ProcessInfo.ThermalState));

        _powerObserver = center.AddObserver(
            NSProcessInfo.PowerStateDidChangeNotification,
            _ => _logger.LogInformation("Low Power Mode {LowPowerMode}", NSProcessInfo.ProcessInfo.LowPowerModeEnabled ? "on" : "off"));

        _memoryObserver = center.AddObserver(
            UIApplication.DidReceiveMemoryWarningNotification,
            _ => OnMemoryWarning());

        _activeObserver = center.AddObserver(
            UIApplication.DidBecomeActiveNotification,
            _ => _isActive = true);

        _backgroundObserver = center.AddObserver(
            UIApplication.DidEnterBackgroundNotification,
            _ => _isActive = false);

        _logger.LogInformation("Device conditions at launch: {Conditions}", DescribeConditions());
    }

    public IDisposable? BeginBackgroundTask(string name)
    {
        // _isActive starts false, so a call made before the first become-active notification still
        // begins a task.
        if (_isActive)
            return null;

        var task = new BackgroundTask(name, _logger);
        // The result is null both when the system gave no id and when the task expired during
        // construction, so the caller has nothing to dispose in either case.
        return task.IsActive ? task : null;
    }

    public string DescribeConditions()
    {
        var info = NSProcessInfo.ProcessInfo;
        string memory;

        lock (_sync)
        {
            memory = _memoryWarnings == 0
                ? "memory warnings 0"
                : $"memory warnings {_memoryWarnings} (last {(DateTime.UtcNow - _lastMemoryWarningAt).TotalSeconds:F0} s ago)";
        }

        return $"thermal {info.ThermalState}, low power {(info.LowPowerModeEnabled ? "on" : "off")}, {memory}";
    }

    void OnMemoryWarning()
    {
        int count;
        lock (_sync)
        {
            count = ++_memoryWarnings;
            _lastMemoryWarningAt = DateTime.UtcNow;
        }

        _logger.LogInformation("Memory warning received ({Count} since launch)", count);
    }

    sealed class BackgroundTask : IDisposable
    {
        readonly string _name;
        readonly ILogger _logger;
        nint _id;
        bool _expired;

        public BackgroundTask(string name, ILogger logger)
        {
            _name = name;
            _logger = logger;
            _id = UIApplication.SharedApplication.BeginBackgroundTask(name, OnExpired);

            _logger.LogDebug("Background task {Name} begun", name);

            // The system may have expired the task before its id was stored; ending it here closes a
            // task that nothing would otherwise close.
            if (Volatile.Read(ref _expired))
                End();
        }

        public bool IsActive => Volatile.Read(ref _id) != UIApplication.BackgroundTaskInvalid;

        void OnExpired()
        {
            Volatile.Write(ref _expired, true);
            _logger.LogInformation("Background task {Name} expired before its keepalive cycle finished", _name);
            End();
        }

        void End()
        {
            // The atomic swap to BackgroundTaskInvalid lets expiry, the constructor check and
            // Dispose all call End, while EndBackgroundTask still runs at most once for an id.
            var id = Interlocked.Exchange(ref _id, UIApplication.BackgroundTaskInvalid);
            if (id == UIApplication.BackgroundTaskInvalid)
                return;

            UIApplication.SharedApplication.EndBackgroundTask(id);
            _logger.LogDebug("Background task {Name} ended", _name);
        }

        public void Dispose() => End();
    }
}
