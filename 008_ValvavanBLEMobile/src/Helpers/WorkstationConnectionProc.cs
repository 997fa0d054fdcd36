using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Exceptions;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using static Valvavan.BLE.Common.BleDefines;

namespace Valvavan.BLE.Mobile.Helpers;

/// <summary>
/// Hard deadline for a BLE link to a workstation.
///
/// One deadline is read once at construction and bounds every step:
/// abandoned-device reconnect, scan, connect, handshake setup and status read.
///
/// What the deadline does after it expires depends on how far the attempt got. Before the
/// connect has started, the attempt is cancelled and <see cref="DeviceNotFoundException"/>
/// is thrown. Once the connect, its setup or its status read is under way, the attempt is
/// cancelled and <see cref="DeviceConnectTimeoutException"/> is thrown. An attempt that has
/// already completed successfully when the deadline expires still returns its connection.
/// </summary>
public sealed class WorkstationConnectionProc
{
    /// <summary>
    /// Connection parameters used for every connect attempt.
    /// </summary>
    public static readonly ConnectParameters DefaultConnectParameters =
        new ConnectParameters(false, true, ConnectionParameterSet.None, false);

    private readonly IBleCentralAdapter _centralAdapter;
    private readonly IBleDeviceInfo _deviceInfo;
    private readonly Guid _workstationId;
    private readonly ILogger _logger;
    private readonly TimeSpan _deadline;
    private readonly TimeSpan _scanCeiling;
    private readonly int _statusReadTimeoutMs;
    private readonly IKeepaliveHost _keepaliveHost;

    /// <summary>
    /// Stops this attempt when the caller gives up on it, when the deadline expires, or when
    /// the proc is cleaned up. Every step of the attempt runs under its token.
    /// </summary>
    private readonly CancellationTokenSource _attemptCts = new CancellationTokenSource();

    /// <summary>
    /// Relative clock for the attempt, started by <see cref="Run"/>. The deadline window
    /// and every logged time are measured against it, so all of them share this origin.
    /// </summary>
    private readonly Stopwatch _elapsed = new Stopwatch();

    /// <summary>
    /// Time spent in each phase, filled in when the phase is left. -1 means the attempt never
    /// reached the phase.
    /// </summary>
    private readonly long[] _phaseMs = new long[(int)ConnectPhase.Done + 1] { -1, -1, -1, -1, -1, -1, -1 };

    /// <summary>
    /// Guards <see cref="_phase"/>, <see cref="_phaseMs"/> and <see cref="_endedIn"/>. The attempt
    /// task updates them on another thread than the caller reading them, so all three move under this lock.
    /// </summary>
    private readonly object _phaseSync = new object();

    /// <summary>
    /// Completed when the scan handler sees an advertisement carrying this proc's workstation id.
    /// </summary>
    private TaskCompletionSource<IDevice>? _deviceTcs;

    /// <summary>
    /// The attempt task, started by the first call to <see cref="Run"/>. Saved here so that
    /// cleaning up an abandoned proc can wait for it to end and dispose a connection it
    /// completes after giving up.
    /// </summary>
    private Task<BleWorkstationConnection>? _attempt;

    /// <summary>
    /// The device the attempt is working on, saved so that cleaning up an abandoned proc can
    /// find a link it left behind.
    /// </summary>
    private IDevice? _device;

    /// <summary>
    /// Where the attempt is, for the failure the proc reports when the deadline expires.
    /// Written by the attempt task as it enters each step; every read and write happens
    /// under <see cref="_phaseSync"/>.
    /// </summary>
    private ConnectPhase _phase = ConnectPhase.NotStarted;

    /// <summary>
    /// When the current phase started, as elapsed time for the attempt.
    /// Guarded by <see cref="_phaseSync"/>.
    /// </summary>
    private TimeSpan _phaseStartedAt;

    /// <summary>
    /// The phase the attempt was in when <see cref="Run"/> returned or threw; <see cref="ConnectPhase.Done"/>
    /// when it produced a connection. Read for the summary. Guarded by <see cref="_phaseSync"/>.
    /// </summary>
    private ConnectPhase _endedIn = ConnectPhase.NotStarted;

    /// <summary>
    /// True when the first connect attempt failed with GATT 133 and the proc retried once.
    /// </summary>
    private bool _gatt133Retried;

    /// <summary>
    /// One connect attempt's progress through the proc. Declared in order, so comparing a value
    /// with a later value tells whether the proc has moved past that step, and the last member
    /// is the bound; <see cref="_phaseMs"/> is sized from it.
    /// </summary>
    internal enum ConnectPhase
    {
        /// <summary>No attempt is in progress.</summary>
        NotStarted,
        /// <summary>Reconnecting the device an earlier attempt abandoned.</summary>
        AbandonedDevice,
        /// <summary>Scanning for an advertisement with this proc's workstation id.</summary>
        Scan,
        /// <summary>Connecting to the found device, including the one-off GATT 133 retry.</summary>
        Connect,
        /// <summary>Discovering services, creating the connection and the handshake step.</summary>
        Setup,
        /// <summary>Waiting for the workstation's status reply.</summary>
        StatusRead,
        /// <summary>The connection is set up and verified.</summary>
        Done,
    }

    /// <param name="workstationId">The target's workstation id.</param>
    /// <param name="centralAdapter">Adapter whose discoveries are watched and which performs the link setup.</param>
    /// <param name="deviceInfo">Read several times per advertisement the scan handler sees.</param>
    public WorkstationConnectionProc(
        Guid workstationId,
        IBleCentralAdapter centralAdapter,
        IBleDeviceInfo deviceInfo,
        ILogger logger)
        : this(workstationId, centralAdapter, deviceInfo, logger,
            TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(6), 3000, null)
    {
    }

    /// <summary>
    /// Lets the deadline, scan ceiling and status read timeout be set; the public constructor
    /// passes 10 s, 6 s and 3000 ms.
    /// </summary>
    internal WorkstationConnectionProc(
        Guid workstationId,
        IBleCentralAdapter centralAdapter,
        IBleDeviceInfo deviceInfo,
        ILogger logger,
        TimeSpan deadline,
        TimeSpan scanCeiling,
        int statusReadTimeoutMs,
        IKeepaliveHost? keepaliveHost = null)
    {
        _workstationId = workstationId;
        _centralAdapter = centralAdapter;
        _deviceInfo = deviceInfo;
        _logger = logger;
        _deadline = deadline;
        _scanCeiling = scanCeiling;
        _statusReadTimeoutMs = statusReadTimeoutMs;
        // Replaced with a no-op host so later code never has to check for null.
        _keepaliveHost = keepaliveHost ?? NullKeepaliveHost.Instance;
    }

    /// <summary>
    /// Time left before the deadline, computed on the same relative clock as every phase
    /// duration so nothing guarded by the deadline depends on the wall clock.
    /// </summary>
    private TimeSpan Remaining
    {
        get
        {
            // Measured on the proc's stopwatch; for example, a 10 s deadline with 10.4 s elapsed
            // gives a negative span, which is clamped below.
            TimeSpan left = _deadline - _elapsed.Elapsed;
            // Clamped at zero because Task.Delay and CancelAfter reject negative spans other than
            // the infinite value.
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }

    private static TimeSpan Min(TimeSpan a, TimeSpan b) => a < b ? a : b;

    /// <summary>
    /// Runs the connection under the deadline given to the constructor.
    /// Runs exactly once per proc: the scanner subscription and the per-device handoff state
    /// are single-use, so a second call throws instead of returning the first attempt's result.
    ///
    /// A device left behind by an earlier, replaced attempt can be passed in
    /// <paramref name="abandonedDevice"/>; it is tried before scanning.
    /// </summary>
    /// <param name="cancellationToken">Fires on user cancel and when the attempt is replaced
    /// with a newer one for the same workstation; both cancel the attempt the same way.</param>
    /// <returns>The verified connection.</returns>
    /// <exception cref="DeviceNotFoundException">The scan ceiling or the deadline expired
    /// before the target was found.</exception>
    /// <exception cref="DeviceConnectTimeoutException">The deadline expired during the BLE
    /// connection setup: connect, service discovery or notification subscription.</exception>
    /// <exception cref="DesktopStatusUnknownException">The connection is up but the handshake did not complete.</exception>
    /// <exception cref="OperationCanceledException">The attempt was cancelled.</exception>
    public async Task<BleWorkstationConnection> Run(IDevice? abandonedDevice = null, CancellationToken cancellationToken = default)
    {
        // An atomic read of the saved attempt; a non-null value means Run has already been called
        // on this proc.
        if (Interlocked.CompareExchange(ref _attempt, null, null) != null)
            throw new InvalidOperationException("A connect proc runs only once");
        // The deadline window opens here; until the stopwatch starts, Remaining still reports the
        // whole deadline.
        _elapsed.Start();

        // Started without awaiting, so the deadline race below can finish first while the attempt
        // is still running.
        Task<BleWorkstationConnection> attempt = RunAttemptAsync(abandonedDevice);
        // Published for CleanUpAsync, which waits on this task and disposes a connection that
        // arrives late.
        Interlocked.Exchange(ref _attempt, attempt);
        // A caller cancel is forwarded to the attempt's own source, so every step running under
        // its token stops too.
        using var callerRegistration = cancellationToken.Register(() => _attemptCts.CancelAsync());
        // Linked so the deadline delay also ends on a caller cancel or when the finally block
        // cancels it.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        try
        {
            // Remaining is read once here. With a 10 s deadline it is about 10 s, and a zero value
            // completes the delay at once.
            Task deadline = Task.Delay(Remaining, linked.Token);

            // A connection that is already finished wins even when the delay completed first, as
            // the class summary promises; an attempt that has failed does not.
            if (await Task.WhenAny(attempt, deadline) == attempt || attempt.IsCompletedSuccessfully)
                return await attempt;  // the attempt surfaces its own result or failure

            // the deadline or the caller came first
            _attemptCts.CancelAsync();
            // A caller cancel surfaces as OperationCanceledException and takes precedence over the
            // deadline failure.
            cancellationToken.ThrowIfCancellationRequested();
            throw DeadlineFailure();
        }
        finally
        {
            // Stops the delay's timer when the attempt finished first, so it does not run on for
            // the rest of the deadline.
            linked.Cancel();
            // Keep the phase the attempt ended in for the summary.
            lock (_phaseSync)
                _endedIn = _phase;
        }
    }

    private Exception DeadlineFailure()
    {
        ConnectPhase phase;
        lock (_phaseSync)
            phase = _phase;

        // These are the phases before the connect starts; reaching the deadline in any of them is
        // reported as the target not being found.
        if (phase is ConnectPhase.NotStarted or ConnectPhase.AbandonedDevice or ConnectPhase.Scan)
        {
            _logger.LogWarning("Workstation {WorkstationId} not found within the {DeadlineSeconds} s connect deadline", _workstationId, _deadline.TotalSeconds);
            return new DeviceNotFoundException($"Target device not found within {_deadline.TotalSeconds:0.###} seconds");
        }

        // The connect, its setup or its status read was under way when the deadline expired.
        _logger.LogWarning("Connect to {WorkstationId} did not complete within its {DeadlineSeconds} s deadline; abandoned in phase {Phase}",
            _workstationId, _deadline.TotalSeconds, phase);
        return new DeviceConnectTimeoutException(_workstationId, _deadline);
    }

    private async Task<BleWorkstationConnection> RunAttemptAsync(IDevice? abandonedDevice)
    {
        CancellationToken token = _attemptCts.Token;
        // Tells the finally block whether the scan still needs stopping; it is cleared just before
        // the normal stop so the scan is not stopped twice.
        bool scanning = false;
        // Subscribed before the scan starts, so no advertisement can arrive without a handler;
        // removed in the finally block.
        _centralAdapter.DeviceDiscovered += Adapter_DeviceDiscovered;

        try
        {
            _logger.LogInformation("Starting connection to device {WorkstationId}...", _workstationId);

            // A device left behind by a replaced attempt is tried first; when it cannot be
            // reused, the target is searched for as usual.
            if (abandonedDevice != null && await TryAbandonedDeviceAsync(abandonedDevice, token) is { } reused)
                return reused;

            EnterPhase(ConnectPhase.Scan);
            // Created before scanning starts; while the field is null the handler drops every
            // match.
            _deviceTcs = new TaskCompletionSource<IDevice>();
            _logger.LogInformation("Starting filtered scan for connection (Valvavan service UUIDs)");
            scanning = true;
            // Not awaited; the wait below bounds how long the scan runs, and the attempt token
            // stops it.
            _centralAdapter.StartScanningForDevicesAsync(CreateValvavanServiceScanFilter(), token);

            IDevice device = await WaitForDeviceAsync(_deviceTcs.Task, token);
            scanning = false;
            await StopScanningSafeAsync();

            // Saved before the connect, so cleanup can also disconnect a link that is only half
            // open.
            _device = device; // what cleaning up the abandoned proc looks for
            await ConnectWithinDeadlineAsync(device, token);
            // A connect that returns without throwing can still leave the device not connected, so
            // the state is checked as well.
            if (device.State != DeviceState.Connected)
                throw new InvalidOperationException($"Failed to connect. State: {device.State}");

            _logger.LogInformation("Successfully connected to device: {DeviceName}", device.Name ?? "Unknown");
            return await CreateConnectionAsync(device);
        }
        finally
        {
            // Cleared so that a match arriving after the attempt has ended is ignored by the
            // handler.
            _deviceTcs = null;
            _centralAdapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            if (scanning)
                await StopScanningSafeAsync();
        }
    }

    private void Adapter_DeviceDiscovered(object? sender, IDevice device)
    {
        // Validates the advertised custom service data decodes to workstationId; the workstation
        // advertises that same value, so no GATT connection is needed just to match it.
        if (!BleAdvertisementHelper.AdvertisementMatchesWorkstationId(device, _workstationId, _logger))
            return;

        // Copied to a local because the attempt's finally block can null the field on another
        // thread after the check.
        TaskCompletionSource<IDevice>? tcs = _deviceTcs;
        if (tcs == null)
            return;

        string deviceAddress = _deviceInfo.GetDeviceAddress(device);
        string deviceAddressType = _deviceInfo.GetDeviceAddressType(device);

        _logger.LogInformation("Found target PC for connection: {WorkstationId}", _workstationId);
        _logger.LogInformation("Found our device: {DeviceName} ({DeviceId})", device.Name ?? "Unknown", device.Id);
        _logger.LogInformation("  MAC Address: {MacAddress}", deviceAddress);
        _logger.LogInformation("  Address Type: {AddressType}", deviceAddressType);
        _logger.LogInformation("  RSSI: {Rssi}", device.Rssi);
        _logger.LogInformation("  State: {State}", device.State);
        // TrySetResult lets the first match win; later advertisements from the same workstation
        // change nothing.
        tcs.TrySetResult(device);
    }

    /// <summary>
    /// Waits for the scan to find the target workstation, bounded both by <see cref="_scanCeiling"/>
    /// and by the attempt deadline.
    /// </summary>
    /// <exception cref="DeviceNotFoundException">The ceiling or the deadline expired first.</exception>
    /// <exception cref="OperationCanceledException">The attempt was cancelled first.</exception>
    private async Task<IDevice> WaitForDeviceAsync(Task<IDevice> found, CancellationToken token)
    {
        // With the defaults the ceiling is min(6 s, about 10 s) = 6 s; if abandoned-device reuse
        // used 5 s, it becomes 5 s.
        TimeSpan ceiling = Min(_scanCeiling, Remaining);

        using var ceilingCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Linked to the attempt token, so a cancel ends the wait early and is rethrown below
        // instead of reporting not found.
        var ceilingTimer = Task.Delay(ceiling, ceilingCts.Token);

        if (await Task.WhenAny(found, ceilingTimer) == found)
        {
            // Stops the ceiling timer once the device has been found.
            ceilingCts.Cancel();
            return await found;
        }

        token.ThrowIfCancellationRequested();
        throw new DeviceNotFoundException($"Target device not found after {ceiling.TotalSeconds:0.###} seconds of scanning");
    }

    /// <summary>
    /// Tries the device a replaced attempt abandoned: gives it one short reconnect and uses it
    /// if that lands, otherwise disconnects it and leaves the caller to search as usual.
    /// </summary>
    /// <returns>The finished connection when the abandoned device is usable, otherwise null.</returns>
    private async Task<BleWorkstationConnection?> TryAbandonedDeviceAsync(IDevice device, CancellationToken token)
    {
        // A disconnected leftover is not tried and no phase is entered, so the summary shows "-"
        // for the abandoned-device phase.
        if (device.State == DeviceState.Disconnected)
        {
            _logger.LogInformation("Device {DeviceId} abandoned by an earlier attempt to {WorkstationId} is disconnected; searching as usual",
                device.Id, _workstationId);
            return null;
        }

        EnterPhase(ConnectPhase.AbandonedDevice);
        _logger.LogInformation("Device {DeviceId} abandoned by an earlier attempt to {WorkstationId} is still {State}; trying it first",
            device.Id, _workstationId, device.State);

        // The reconnect gets at most 2000 ms; with 800 ms of the deadline left, it gets 800 ms.
        TimeSpan bound = Min(TimeSpan.FromMilliseconds(2000), Remaining);
        using (var reconnectCts = CancellationTokenSource.CreateLinkedTokenSource(token))
        {
            reconnectCts.CancelAfter(bound);
            // Only a lapse of this bound is swallowed; cancelling the attempt itself still
            // propagates as OperationCanceledException.
            try
            {
                await _centralAdapter.ConnectToDeviceAsync(device, DefaultConnectParameters, reconnectCts.Token);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                _logger.LogInformation("Abandoned device {DeviceId} did not reconnect within {BoundMs} ms", device.Id, (long)bound.TotalMilliseconds);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogInformation("Abandoned device {DeviceId} did not reconnect: {Message}", device.Id, ex.Message);
            }
        }

        // Reuse is decided from the device state, not from whether the reconnect threw.
        if (device.State == DeviceState.Connected)
        {
            _device = device;
            _logger.LogInformation("Reconnected abandoned device {DeviceId} for {WorkstationId}", device.Id, _workstationId);
            // this path skips the scan and ConnectWithinDeadlineAsync
            return await CreateConnectionAsync(device);
        }

        // A link that is neither connected nor disconnected is torn down before scanning, bounded
        // by what is left of the deadline.
        if (device.State != DeviceState.Disconnected)
            await DisconnectLeftoverAsync(device, "an abandoned device that could not be reused", Remaining);
        return null;
    }

    /// <summary>
    /// Connects to the found device, bounded by what is left of the deadline. On Android a
    /// GATT 133 failure is retried once when the deadline leaves room for it.
    /// </summary>
    /// <exception cref="DeviceConnectTimeoutException">The deadline expired during the connect itself.</exception>
    private async Task ConnectWithinDeadlineAsync(IDevice device, CancellationToken token)
    {
        EnterPhase(ConnectPhase.Connect);
        _logger.LogInformation("Connecting to device: {DeviceName}", device.Name ?? "Unknown");

        using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        // One timer covers both the first connect and the GATT 133 retry.
        connectCts.CancelAfter(Remaining);

        // Only a lapse of the deadline timer becomes DeviceConnectTimeoutException; a cancel of
        // the attempt stays OperationCanceledException.
        try
        {
            try
            {
                await _centralAdapter.ConnectToDeviceAsync(device, DefaultConnectParameters, connectCts.Token);
            }
            catch (Exception ex) when (_deviceInfo.IsAndroid() && IsGatt133(ex) && !connectCts.IsCancellationRequested
                                       && device.State == DeviceState.Disconnected)
            {
                // GATT 133 on the first connect after a close is almost always the stack still
                // releasing the last gatt object; a short wait and one retry is the known fix.
                // Only when the link is actually down, and only when the deadline has room for it.
                TimeSpan retryRoom = Remaining;
                // The retry needs a 400 ms wait plus a whole connect; with less than 1500 ms left,
                // the first failure is rethrown unchanged.
                if (retryRoom < TimeSpan.FromMilliseconds(1500))
                {
                    _logger.LogWarning("Connect to {DeviceName} failed with GATT 133; no retry, only {RemainingMs} ms of the deadline left",
                        device.Name ?? "Unknown", (long)retryRoom.TotalMilliseconds);
                    throw;
                }

                _logger.LogWarning("Connect to {DeviceName} failed with GATT 133; retrying once in {DelayMs} ms",
                    device.Name ?? "Unknown", 400);
                // Read only by LogSummary.
                _gatt133Retried = true;
                // Waits under the connect token, so the deadline can also cut this wait short.
                await Task.Delay(400, connectCts.Token);
                await _centralAdapter.ConnectToDeviceAsync(device, DefaultConnectParameters, connectCts.Token);
            }

            // Success, and a failure that is already carrying its own message (timeout,
            // security, GATT status), both flow back to the caller.
        }
        catch (OperationCanceledException) when (connectCts.IsCancellationRequested && !token.IsCancellationRequested)
        {
            _logger.LogWarning("Connect to device {DeviceName} did not complete within the {DeadlineSeconds} s deadline; cancelled",
                device.Name ?? "Unknown", _deadline.TotalSeconds);
            throw new DeviceConnectTimeoutException(_workstationId, _deadline);
        }
    }

    /// <summary>
    /// GATT 133 as Plugin.BLE reports it: the connection exception carrying the raw status at
    /// the end of its message, so matching the message tells this failure apart.
    /// </summary>
    internal static bool IsGatt133(Exception ex) => ex is DeviceConnectionException && ex.Message.EndsWith("GattCallback error: 133", StringComparison.Ordinal);

    /// <summary>
    /// Builds the verified link once something connected. Covers service and characteristic
    /// discovery and the handshake step.
    /// </summary>
    /// <remarks>
    /// A peer that stops answering must reach the attempt's cleanup instead of holding up the
    /// caller, so the status read is bounded by what is left of the deadline.
    /// </remarks>
    private async Task<BleWorkstationConnection> CreateConnectionAsync(IDevice device)
    {
        // Everything from here until the status provider runs counts as setup: discovery and
        // channel creation.
        EnterPhase(ConnectPhase.Setup);

        BleWorkstationConnection connection = await BleWorkstationConnection.CreateAsync(
            device, _deviceInfo, _centralAdapter, _workstationId, _logger,
            statusRequestDelayMs: 3000, statusReadTimeoutMs: _statusReadTimeoutMs,
            keepaliveHost: _keepaliveHost, channelSetupTimeoutMs: 5000,
            statusTimeoutProvider: () =>
            {
                // The step starts only after service and characteristic discovery, so what counts
                // against the deadline is the handshake itself.
                EnterPhase(ConnectPhase.StatusRead);
                // Remaining is read when the provider is called, not when CreateAsync starts; with
                // 1200 ms left the read gets min(3000, 1200) = 1200 ms.
                return (int)Min(TimeSpan.FromMilliseconds(_statusReadTimeoutMs), Remaining).TotalMilliseconds;
            });

        // A link whose status never arrived is disposed here; one whose status is known but is
        // "cannot log on" is still returned.
        if (!connection.IsCanLogonKnown)
        {
            connection.Dispose();
            throw new DesktopStatusUnknownException(_workstationId);
        }

        // Done is entered only after verification; LogSummary adds no in-progress time for Done.
        EnterPhase(ConnectPhase.Done);
        return connection;
    }

    /// <summary>
    /// Stops an attempt the caller abandoned, disposes the connection, if any, that still
    /// arrived afterwards, and disconnects the device the attempt left behind.
    /// </summary>
    /// <returns>
    /// The device the attempt left behind when it is still not disconnected, so a later attempt
    /// can try it first. Null when nothing is left or the cleanup failed.
    /// </returns>
    /// <remarks>
    /// Bounded so a wedged OS call cannot stall the host: the wait for the attempt lasts at most
    /// three deadlines, and a connection the attempt produces later is disposed in the background.
    /// </remarks>
    public async Task<IDevice?> CleanUpAsync()
    {
        var cleanupElapsed = Stopwatch.StartNew();
        try
        {
            // Null when Run was never called; then only the saved device is checked.
            if (Interlocked.CompareExchange(ref _attempt, null, null) is { } attempt)
            {
                // A finished attempt is not cancelled; its result is handled below.
                if (!attempt.IsCompleted)
                    _attemptCts.CancelAsync();
                // With the default 10 s deadline, this waits at most 30 s.
                if (!await EndsWithinAsync(attempt, 3 * _deadline))
                {
                    // A call that does not respond to cancel; waiting on it would hang the
                    // cleanup. What it produces afterwards, including a connection, is disposed
                    // in the background instead.
                    _logger.LogWarning("Connect attempt to {WorkstationId} still running {ElapsedMs} ms after it was abandoned; closing its device anyway",
                        _workstationId, cleanupElapsed.ElapsedMilliseconds);
                    // Disposes a connection that arrives late; reading Exception marks a failure
                    // as observed.
                    _ = attempt.ContinueWith(
                        t =>
                        {
                            if (t.IsCompletedSuccessfully) t.Result.Dispose();
                            else _ = t.Exception; // observe the failure
                        },
                        TaskScheduler.Default);
                }
                else
                {
                    // This disposes the result even if Run returned it to a caller, so this should
                    // only be called for a proc whose result nobody took.
                    try { (await attempt).Dispose(); } // nobody took this connection; disposing it releases the device
                    catch { /* the attempt's failure is its own exception, already observed by its awaiter */ }
                }
            }

            // Whatever is still connected is disconnected here, bounded by the deadline.
            IDevice? device = _device;
            // The device field is set only once a device has been chosen, so it is null for an
            // attempt that never found one.
            if (device != null && device.State != DeviceState.Disconnected)
                await DisconnectLeftoverAsync(device);

            // The state is read again after the disconnect; a device that is still up is returned
            // so a later attempt can try it first.
            bool handOff = device != null && device.State != DeviceState.Disconnected;
            _logger.LogInformation(
                "Cleanup of the connect attempt to {WorkstationId} ended after {ElapsedMs} ms: {Outcome}",
                _workstationId, cleanupElapsed.ElapsedMilliseconds,
                handOff ? $"device {device!.Id} still {device.State}" : "no link left");
            return handOff ? device : null;
        }
        catch (Exception ex)
        {
            // Cleanup never throws; any failure is logged and yields null.
            _logger.LogWarning(ex, "Cleanup of the connect attempt to {WorkstationId} failed after {ElapsedMs} ms", _workstationId, cleanupElapsed.ElapsedMilliseconds);
            return null;
        }
    }

    /// <summary>
    /// Waits for the task to end or the bound to lapse, whichever comes first. Unlike awaiting the
    /// task, this cannot hang on a response that never comes.
    /// </summary>
    private static async Task<bool> EndsWithinAsync(Task task, TimeSpan bound)
    {
        // Saves creating a timer when the task has already ended.
        if (task.IsCompleted)
            return true;

        var boundCts = new CancellationTokenSource();
        try
        {
            bool ended = await Task.WhenAny(task, Task.Delay(bound, boundCts.Token)) == task;
            // Ends the delay's timer when the task won, so it does not run on for the whole bound.
            boundCts.Cancel();
            return ended;
        }
        finally
        {
            boundCts.Dispose();
        }
    }

    /// <summary>
    /// One line that records what the attempt cost and where it stopped, for measuring the next
    /// change against.
    /// </summary>
    /// <remarks>
    /// A phase still in progress contributes its time so far; all figures are measured on the
    /// proc's own clock, and the wait before the attempt is reported separately.
    /// </remarks>
    internal void LogSummary(string outcome, TimeSpan slotWait)
    {
        // The -1 marker for a phase that was never reached prints as "-".
        static string Ms(long ms) => ms < 0 ? "-" : $"{ms} ms";

        TimeSpan now = _elapsed.Elapsed;
        long[] phaseMs;
        ConnectPhase endedIn;
        lock (_phaseSync)
        {
            phaseMs = (long[])_phaseMs.Clone();
            endedIn = _endedIn;
            // A phase still in progress adds its time up to this call; for example, a scan entered
            // at 1200 ms and logged at 7300 ms shows 6100 ms.
            if (_phase != ConnectPhase.NotStarted && _phase != ConnectPhase.Done)
                phaseMs[(int)_phase] = Math.Max(phaseMs[(int)_phase], 0) + (long)(now - _phaseStartedAt).TotalMilliseconds;
        }

        _logger.LogInformation(
            "Connect summary for {WorkstationId}: {Outcome} in phase {Phase} after {TotalMs} ms; slot wait {SlotWaitMs} ms, " +
            "abandoned device {AbandonedDevice}, scan {Scan}, connect {Connect} (GATT 133 retry: {Gatt133Retried}), setup {Setup}, status read {StatusRead}",
            _workstationId, outcome, endedIn, (long)now.TotalMilliseconds, (long)slotWait.TotalMilliseconds,
            Ms(phaseMs[(int)ConnectPhase.AbandonedDevice]), Ms(phaseMs[(int)ConnectPhase.Scan]),
            Ms(phaseMs[(int)ConnectPhase.Connect]), _gatt133Retried ? "yes" : "no",
            Ms(phaseMs[(int)ConnectPhase.Setup]), Ms(phaseMs[(int)ConnectPhase.StatusRead]));
    }

    /// <summary>
    /// Records that the attempt has moved on to the next step, closing out the phase it leaves.
    /// </summary>
    private void EnterPhase(ConnectPhase next)
    {
        // The whole update happens under the lock, so readers never see a new phase paired with
        // the old start time.
        lock (_phaseSync)
        {
            TimeSpan now = _elapsed.Elapsed;
            // Time before the first phase is entered is not recorded.
            if (_phase != ConnectPhase.NotStarted)
                _phaseMs[(int)_phase] = Math.Max(_phaseMs[(int)_phase], 0) + (long)(now - _phaseStartedAt).TotalMilliseconds;
            _phase = next;
            _phaseStartedAt = now;
        }
    }

    /// <summary>
    /// Disconnects a device left behind, bounded so a wedged OS call cannot stall the caller.
    /// </summary>
    /// <remarks>
    /// Falls back to the attempt's deadline when no bound is given; the abandoned-device reuse
    /// hands over what is left of the deadline instead.
    /// </remarks>
    private async Task DisconnectLeftoverAsync(IDevice device, string leftBy = "a failed connect", TimeSpan? bound = null)
    {
        if (device.State == DeviceState.Disconnected)
            return;

        try
        {
            // With no bound given, the whole deadline applies (10 s by default), not what is left
            // of it.
            using var boundCts = new CancellationTokenSource(bound ?? _deadline);
            await _centralAdapter.DisconnectDeviceAsync(device, boundCts.Token);
            if (device.State == DeviceState.Disconnected)
                _logger.LogInformation("Disconnected device {DeviceName} left behind by {LeftBy}", device.Name ?? "Unknown", leftBy);
            else
                // the disconnect returned but the link is still up
                _logger.LogWarning("Device {DeviceName} left behind by {LeftBy} is still {State} after the disconnect; Plugin.BLE has no gatt to close it with", device.Name ?? "Unknown", leftBy, device.State);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not disconnect device {DeviceName} left behind by {LeftBy}", device.Name ?? "Unknown", leftBy);
        }
    }

    private async Task StopScanningSafeAsync()
    {
        try
        {
            // Runs in finally blocks, so a failure is logged instead of thrown, which would
            // replace the attempt's own result or exception.
            await _centralAdapter.StopScanningForDevicesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to stop scanning");
        }
    }

    /// <summary>
    /// The filter only narrows the scan; the discovery handler still checks the advertised
    /// workstation id.
    /// </summary>
    private static ScanFilterOptions CreateValvavanServiceScanFilter() => new ScanFilterOptions
    {
        ServiceUuids = new[] { ServiceUuid, GenerateServiceUuid(OldServiceId) }
    };
}
