// Stands in for the iOS BrowserForegroundService: the phone played here is an iPhone, which cannot
// hand the foreground back to the browser, so callers finish on the confirmation screen.
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;

namespace CyneZa.StandIns
{
    public sealed class BrowserForegroundServiceStandIn : IBrowserForegroundService
    {
        private readonly ILogger<BrowserForegroundServiceStandIn> _log;

        public BrowserForegroundServiceStandIn(ILogger<BrowserForegroundServiceStandIn> log)
        {
            _log = log;
        }

        public bool CanReturnToBrowser => false;

        public bool TryReturnToBrowser()
        {
            _log.LogInformation("Cannot hand the foreground back on iOS; the caller must end on the confirmation screen");
            return false;
        }
    }
}
