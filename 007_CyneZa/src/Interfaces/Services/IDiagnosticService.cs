namespace CyneZa.Interfaces.Services;

/// <summary>
/// Provides centralized diagnostic tracking by delegating to the
/// Microsoft App Center API for capturing exceptions and logging events.
/// </summary>
public interface IDiagnosticService
{
    /// <summary>
    /// Forwards a caught exception to the configured diagnostic vendor, attaching optional context properties.
    /// </summary>
    /// <param name="exception">The exception to report.</param>
    /// <param name="properties">Optional structured properties with operation context (e.g. serverUrl, requestId).</param>
    void TrackError(Exception exception, IDictionary<string, string>? properties = null);

    /// <summary>
    /// Forwards a business/behaviour event to the configured diagnostic vendor.
    /// </summary>
    /// <param name="eventName">Event name (one of the constants in <see cref="AppCenterEventsNames"/>).</param>
    /// <param name="properties">Optional structured properties attached to the event.</param>
    void TrackEvent(string eventName, IDictionary<string, string>? properties = null);
}
