using System.Diagnostics.CodeAnalysis;

namespace CyneZa.Links;

/// <summary>
/// Holds the last incoming link until it is acted on -- a single, optional value rather than a queue, so a
/// delivery can replace one that was never acted on.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>every access to the stored state goes through one lock, because a link can arrive on one thread while
/// another takes it.</item>
/// <item>a link that outlives <see cref="LinkLifetime"/> is discarded rather than acted on.</item>
/// <item>
/// an immediate repeat of the same link is ignored, so a redelivery or a duplicate route does not act again on a
/// link that was just stored or taken.
/// </item>
/// </list>
/// </remarks>
public sealed class IncomingLinkStore
{
    /// <summary>
    /// How long a stored link stays actionable, measured from when it arrived. Past it the link is discarded.
    /// </summary>
    public static readonly TimeSpan LinkLifetime = TimeSpan.FromMinutes(5);

    /// <summary>
    /// How long a repeat delivery of the same link is ignored.
    /// </summary>
    /// <remarks>
    /// Measured from the last time the link was stored or taken, not from when it was stored.
    /// </remarks>
    public static readonly TimeSpan RepeatWindow = TimeSpan.FromSeconds(2);

    private readonly TimeProvider _time;
    private readonly Action<string>? _log;
    private readonly object _lock = new();

    private string? _stored;
    /// <summary>
    /// _storedAt is wall-clock time for the lifetime check, while _recentAt below is a monotonic
    /// TimeProvider timestamp, so the repeat window is not moved by clock changes.
    /// </summary>
    private DateTimeOffset _storedAt;

    /// <summary>
    /// The last link stored or taken, and when. It starts null, so the first delivery can never
    /// count as a repeat.
    /// </summary>
    private string? _recent;
    private long _recentAt;

    /// <param name="log">Optional sink for messages about discarded, replaced and redundant links.</param>
    public IncomingLinkStore(TimeProvider time, Action<string>? log = null)
    {
        _time = time;
        _log = log;
    }

    /// <summary>
    /// Raised when a believed-actionable link is stored. The handler runs on the storing thread -- marshal to
    /// the UI thread before acting on it. Not raised for a repeat delivery of a link being processed already.
    /// </summary>
    public event EventHandler<string>? LinkStored;

    /// <summary>
    /// Whether a link is waiting to be acted on, without taking the link off the store.
    /// </summary>
    public bool HasPendingLink()
    {
        bool hasPendingLink;
        string? message;

        lock (_lock)
        {
            // This may discard a stale link as a side effect, so a later TryTake will not see it.
            hasPendingLink = HasFreshLinkLocked(out message);
        }

        Log(message);

        return hasPendingLink;
    }

    /// <summary>
    /// Stores a delivered link.
    /// </summary>
    public void Store(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return;

        bool isActionable;
        string? message = null;

        lock (_lock)
        {
            long now = _time.GetTimestamp();
            var elapsed = _time.GetElapsedTime(_recentAt, now);

            // A repeat is judged against the last link stored or taken, even if that link has
            // since gone stale. Example: a link taken at t and redelivered at t+1.5 s is ignored,
            // but at t+2.5 s it is stored again.
            if (string.Equals(url, _recent, StringComparison.Ordinal) && elapsed < RepeatWindow)
            {
                message = $"Ignoring a repeated delivery of a link stored or taken {elapsed.TotalMilliseconds:F0} ms ago: '{url}'";
                isActionable = false;
            }
            else
            {
                // Only a different pending URL is reported. The same URL just refreshes its
                // arrival time.
                if (_stored is not null && _stored != url)
                    message = $"Replacing a link that was never acted on: '{_stored}'";

                _stored = url;
                _storedAt = _time.GetUtcNow();
                _recent = url;
                _recentAt = now;
                isActionable = true;
            }
        }

        // Logging and the event run outside the lock, so a slow sink or a LinkStored handler never
        // runs while the lock is held.
        Log(message);

        if (isActionable)
            LinkStored?.Invoke(this, url);
    }

    /// <summary>
    /// Takes the stored link, if there is a fresh one, clearing it.
    /// </summary>
    public bool TryTake([NotNullWhen(true)] out string? url)
    {
        string? message;

        lock (_lock)
        {
            if (HasFreshLinkLocked(out message))
            {
                url = _stored!;
                _stored = null;
                _recent = url;
                // Taking counts as recent too, so a redelivery of the link just taken is ignored
                // for RepeatWindow.
                _recentAt = _time.GetTimestamp();
            }
            else
            {
                url = null;
            }
        }

        Log(message);

        return url is not null;
    }

    /// <summary>
    /// Returns whether there is a link within <see cref="LinkLifetime"/>, discarding it if it has gone stale.
    /// </summary>
    /// <remarks>
    /// Always called with <see cref="_lock"/> held.
    /// </remarks>
    private bool HasFreshLinkLocked(out string? message)
    {
        message = null;

        if (_stored is null)
            return false;

        var age = _time.GetUtcNow() - _storedAt;

        // The bound is inclusive. Example: a link stored at 10:00:00 is still fresh at exactly
        // 10:05:00 and is discarded just after.
        if (age <= LinkLifetime)
            return true;

        message = $"Discarding a link that went stale after {age.TotalSeconds:F0}s: '{_stored}'";
        _stored = null;

        return false;
    }

    /// <remarks>
    /// Called outside the lock. A sink that throws is ignored, so a log line can never cost the caller a link.
    /// </remarks>
    private void Log(string? message)
    {
        if (message is null || _log is null)
            return;

        try
        {
            _log(message);
        }
        catch
        {
        }
    }
}
