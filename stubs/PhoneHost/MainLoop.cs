// Stands in for the phone's main (UI) thread: one thread that runs the app's posted work in order,
// the MAUI dispatcher and timers over it, and MainThread.* pointed at it.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace PhoneHost;

sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> _work = new();
    readonly BlockingCollection<string> _commands = new();
    readonly Thread _thread = Thread.CurrentThread;

    public bool IsMainThread => Thread.CurrentThread == _thread;

    /// <summary>Makes the calling thread the main thread of the app.</summary>
    public MainLoop()
    {
        SetSynchronizationContext(this);
        DispatcherProvider.SetCurrent(new Provider(new LoopDispatcher(this)));
        // MainThread has no public setter off the phone platforms: its internal hook is used.
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [new Func<bool>(() => IsMainThread), new Action<Action>(Enqueue)]);
    }

    public void Enqueue(Action action) => _work.Add(action);

    public override void Post(SendOrPostCallback d, object? state) => Enqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsMainThread) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Enqueue(() => { try { d(state); } finally { done.Set(); } });
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>A line typed by the user; taken by <see cref="NextCommand"/> between work items.</summary>
    public void AddCommand(string line) => _commands.Add(line);

    public void EndCommands() => _commands.CompleteAdding();

    /// <summary>Runs the app's work until a command arrives; null once input has ended.</summary>
    public string? NextCommand(Action? onIdle = null)
    {
        while (true)
        {
            if (_commands.TryTake(out var line))
                return line;
            if (_commands.IsCompleted)
                return null;
            if (_work.TryTake(out var action, 300))
                Run(action);
            else
                onIdle?.Invoke();
        }
    }

    /// <summary>
    /// Runs the app's work until it has been quiet for a moment (or <paramref name="max"/> has passed),
    /// the way a screen settles after a tap.
    /// </summary>
    public void Settle(TimeSpan max)
    {
        var end = DateTime.UtcNow + max;
        while (DateTime.UtcNow < end && _work.TryTake(out var action, 300))
            Run(action);
    }

    /// <summary>Runs the app's work for the whole of <paramref name="time"/>.</summary>
    public void RunFor(TimeSpan time)
    {
        var end = DateTime.UtcNow + time;
        for (var left = end - DateTime.UtcNow; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
            if (_work.TryTake(out var action, left))
                Run(action);
    }

    static void Run(Action action)
    {
        try { action(); }
        catch (Exception e) { Console.WriteLine($"! unhandled on the main thread: {e}"); }
    }

    sealed class Provider(IDispatcher dispatcher) : IDispatcherProvider
    {
        public IDispatcher GetForCurrentThread() => dispatcher;
    }

    sealed class LoopDispatcher(MainLoop loop) : IDispatcher
    {
        public bool IsDispatchRequired => !loop.IsMainThread;

        public bool Dispatch(Action action) { loop.Enqueue(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => loop.Enqueue(action), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LoopTimer(loop);
    }

    sealed class LoopTimer(MainLoop loop) : IDispatcherTimer
    {
        Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = !IsRepeating ? Timeout.InfiniteTimeSpan : Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _timer = new Timer(_ => loop.Enqueue(OnTick), null, Interval, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        void OnTick()
        {
            if (_timer is null)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
