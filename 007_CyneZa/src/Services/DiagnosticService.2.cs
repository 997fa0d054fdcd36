/*
 * Passes analytics events and tracked errors unchanged to the injected AppCenter service, so
 * callers depend only on IDiagnosticService.
 */
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace CyneZa.Services
{
    internal class DiagnosticService : IDiagnosticService
    {
        readonly ILogger _logger;
        readonly IAppCenterService _appCenterService;

        public DiagnosticService(
            IAppCenterService appCenterService,
            ILogger<DiagnosticService> logger)
        {
            _appCenterService = appCenterService;
            _logger = logger;
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null)
        {
            _appCenterService.TrackEvent(eventName, properties);
        }

        public void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            // Any log attachment is added inside the AppCenter service, not here.
            _appCenterService.TrackError(exception, properties);
        }
    }
}
