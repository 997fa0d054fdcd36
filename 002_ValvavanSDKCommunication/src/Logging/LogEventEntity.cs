/*
 * Serializable record of one log event with id, timestamp, message, code, severity, source, device
 * and stack trace.
 */
using System;

namespace Valvavan.SDK.Communication.Logging
{
    [Serializable]
    public class LogEventEntity
    {
        public int ID { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
        public LogErrorSeverity Severity { get; set; }
        public string Source { get; set; }
        public string DeviceId { get; set; }
        public string StackTrace { get; set; }

        public override string ToString()
        {
            // Produces a tab-separated line with the time to milliseconds, e.g. "14:05:09.123";
            // ID, Code and DeviceId are left out.
            return $"{Timestamp.ToString("HH:mm:ss.fff")}\t{Source}\t{Severity}\t{Message}\t{StackTrace}";
        }
    }   
}
