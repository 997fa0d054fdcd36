/*
 * Declares internal App Center start, crash-reporting and analytics types whose methods do
 * nothing, so calls to them compile and run without sending data.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    internal static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    internal class ErrorReport { }

    internal class ErrorAttachmentLog
    {
        /// <summary>
        /// Returns null for any input; the data, file name and content type are ignored.
        /// </summary>
        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) => null;
    }

    internal static class Crashes
    {
        /// <summary>
        /// These properties only store assigned delegates; nothing here ever invokes them.
        /// </summary>
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }
        public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    internal static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}
