/*
 * Sets up crash and analytics reporting, then forwards events and errors to it, attaching
 * compressed logs whenever a log compressor is registered. Initialize must run before tracking. It
 * installs the crash callbacks, fetches one secret per platform over HTTP, joins them and starts
 * AppCenter with Analytics and Crashes. Any exception during that is logged and not rethrown.
 * TrackEvent and TrackError then call the started services directly.
 */
using Valvavan.SDK.Communication.Log;
using CyneZa.Interfaces.Services;
using MetroLog.Operators;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyneZa.Services
{
    internal class AppCenterService : IAppCenterService
    {
        readonly ILogger _logger;

        public AppCenterService(ILogger<AppCenterService> logger)
        {
            _logger = logger;
        }

        public async Task Initialize()
        {
            try
            {
                // Add handling of logs compression and sharing when the application crashes
                if (LogOperatorRetriever.Instance.TryGetOperator(out ILogCompressor logCompressor))
                {
                    // When a crash report is sent, this blocks until the compressor's task
                    // finishes and attaches its bytes as a single zip file.
                    Crashes.GetErrorAttachments = (ErrorReport report) =>
                    {
                        var task = logCompressor.GetCompressedLogs();
                        task.Wait();
                        byte[] bytes = task.Result.ToArray();
                        return new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithBinary(bytes, "logs.zip", "application/x-zip-compressed") };
                    };

                    // Accepts every crash report.
                    Crashes.ShouldProcessErrorReport = (ErrorReport report) =>
                    {
                        return true; // return true if the crash report should be processed, otherwise false.
                    };
                }

                // The two requests run one after another, and a failure in either jumps to the
                // catch, so AppCenter is not started.
                string androidSecret = await GetAndroidSecret();
                string iosSecret = await GetiOSSecret();
                // With secrets a and b this builds "android=a;ios=b;".
                var secret = $"android={androidSecret};" +
                             $"ios={iosSecret};";

                AppCenter.Start(secret,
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
            // Stays null when no compressor is registered, so the error is then tracked without an
            // attachment.
            ErrorAttachmentLog attachmentLog = null;

            if (LogOperatorRetriever.Instance.TryGetOperator(out ILogCompressor logCompressor))
            {
                // Blocks the caller until compression ends, and a failure there surfaces from Wait
                // as an exception out of TrackError.
                var task = logCompressor.GetCompressedLogs();
                task.Wait();
                byte[] bytes = task.Result.ToArray();
                attachmentLog = ErrorAttachmentLog.AttachmentWithBinary(bytes, "logs.zip", "application/x-zip-compressed");
            }

            Crashes.TrackError(exception, properties, attachmentLog);
        }

        /// <summary>
        /// Each call creates and disposes its own HttpClient and returns the response body
        /// unchanged.
        /// </summary>
        async Task<string> GetAndroidSecret()
        {
            using HttpClient client = new HttpClient();
            string actual = await client.GetStringAsync("https://secrets-function.example/api/AndroidSecretFunction");

            return actual;
        }

        async Task<string> GetiOSSecret()
        {
            using HttpClient client = new HttpClient();
            string actual = await client.GetStringAsync("https://secrets-function.example/api/iOSSecretFunction");

            return actual;
        }
    }
}
