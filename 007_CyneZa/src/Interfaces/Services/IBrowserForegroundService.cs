namespace CyneZa.Interfaces.Services;

/// <summary>
/// Provides the ability to bring the user back to their originating browser
/// after completing an SSO operation.  Uses platform-specific intents/actions
/// to launch the browser app without requiring a stored package identifier or
/// callback URL — the system automatically returns to the most recent browser.
/// </summary>
public interface IBrowserForegroundService
{
    /// <summary>
    /// True when a <see cref="IBrowserForegroundService.TryReturnToBrowser"/> call was deferred because the app was still in the
    /// foreground at calling time — the platform intent/action would have been a no-op, giving the user no chance
    /// to see the result. The caller is expected to honour this flag by queueing the return for the next
    /// foreground (only when the current queued operation succeeded), or by letting the user continue in-app
    /// (when the operation failed and the user may want to retry or choose another account).
    /// Reset to <c>false</c> at the start of every fresh browser-return decision.
    /// </summary>
    bool CanReturnToBrowser { get; }

    /// <summary>
    /// Attempts to bring the most recent browser to the foreground.
    /// Uses platform-specific mechanisms:
    /// - Android: FLAG_ACTIVITY_LAUNCH_ADJACENT (native split-screen) or REORDER_TO_FRONT
    /// - iOS: LSApplicationWorkspace to restore last active app
    /// </summary>
    /// <returns>True if the attempt was successfully launched; false if the operation failed
    /// (e.g. multi-window constraint blocking foreground transition on Android).</returns>
    bool TryReturnToBrowser();
}
