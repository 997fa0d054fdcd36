/*
 * Implements the browser-foreground service for iOS as a fixed refusal: the capability flag is
 * false, and each attempt only logs and fails.
 */
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;

namespace CyneZa.Platforms.iOS.Services;

public class BrowserForegroundService : IBrowserForegroundService
{
    private readonly ILogger<BrowserForegroundService> _log;

    public BrowserForegroundService(ILogger<BrowserForegroundService> log)
    {
        _log = log;
    }

    public bool CanReturnToBrowser => false;

    public bool TryReturnToBrowser()
    {
        _log.LogInformation("Cannot hand the foreground back on iOS; the caller must end on the confirmation screen");
        // Returning false tells the caller that no handoff took place.
        return false;
    }
}
