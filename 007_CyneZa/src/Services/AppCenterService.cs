/*
 * Starts App Center analytics and crash reporting, then sends events and handled errors to it,
 * attaching zipped app logs to crash and error reports. Initialize must run first. It wires the
 * crash attachment callbacks, fetches the app secret for each platform over HTTP, and only then
 * calls AppCenter.Start. After that, TrackEvent and TrackError go straight to the SDK.
 */
using MetroLog.Operators;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyneZa.Services;

class AppCenterService : Interfaces.Services.IAppCenterService
{
    readonly ILogger<AppCenterService> _logger;

    public AppCenterService(ILogger<AppCenterService> logger)
    {
        _logger = logger;
    }

    public async Task Initialize()
    {
        try
        {
            // The attachment callbacks are installed only when a log compressor operator is
            // registered; otherwise crash reports are sent without logs.
            if (LogOperatorRetriever.Instance.TryGetOperator(out ILogCompressor compressor))
            {
                Crashes.GetErrorAttachments = (ErrorReport report) => CreateLogsAttachment();
                // Every crash report is approved for sending, with no user prompt in between.
                Crashes.ShouldProcessErrorReport = (report) => true;
            }

            // The two secrets are fetched one after the other; if either request fails, the catch
            // below logs it and Start is never called.
            var androidSecret = await GetAndroidSecret();
            var iOSSecret = await GetiOSSecret();

            AppCenter.Start($"android={androidSecret};" +
                            $"ios={iOSSecret};",
                            typeof(Analytics), typeof(Crashes));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception when AppCenter initialization");
        }
    }

    public void TrackEvent(string eventName, IDictionary<string, string> properties = null)
    {
        Analytics.TrackEvent(eventName, properties);
    }

    public void TrackError(Exception exception, IDictionary<string, string> properties = null)
    {
        try
        {
            // Logs are gathered on each call, so a handled error carries the logs as they stand at
            // the moment it is tracked.
            Crashes.TrackError(exception, properties, CreateLogsAttachment());
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not report an error to App Center");
        }
    }

    ErrorAttachmentLog[] CreateLogsAttachment()
    {
        try
        {
            var compressedLogs = Utils.LogsHelper.GetLogs();

            // An empty log archive yields no attachment rather than an empty zip file.
            if (compressedLogs.Length == 0)
                return [];

            return [
                    ErrorAttachmentLog.AttachmentWithBinary(compressedLogs, "logs.zip", "application/x-zip-compressed")
                ];
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Logs not attached to the error report");

            // Returning an empty array lets the report still be sent when the logs cannot be read.
            return [];
        }
    }

    async Task<string> GetAndroidSecret()
    {
        using var client = new HttpClient();
        var secret = await client.GetStringAsync("https://authenticator-function.example/api/AndroidSecretFunction");
        return secret;
    }

    async Task<string> GetiOSSecret()
    {
        using var client = new HttpClient();
        return await client.GetStringAsync("https://authenticator-function.example/api/iOSSecretFunction");
    }
}
