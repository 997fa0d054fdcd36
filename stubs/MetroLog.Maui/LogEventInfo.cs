// Stand-in for the MetroLog.Net6 package (not served here): one log event and the single line it
// is written as (sequence|time|LEVEL|thread|logger|message --> exception).
using System;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace MetroLog
{
    public class LogEventInfo
    {
        static long _lastSequenceId;

        public LogEventInfo(LogLevel level, string logger, string message, Exception exception)
        {
            SequenceID = Interlocked.Increment(ref _lastSequenceId);
            TimeStamp = DateTimeOffset.Now;
            Level = level;
            Logger = logger;
            Message = message;
            Exception = exception;
        }

        public long SequenceID { get; }
        public DateTimeOffset TimeStamp { get; }
        public LogLevel Level { get; }
        public string Logger { get; }
        public string Message { get; }
        public Exception Exception { get; }

        public override string ToString()
        {
            var line = $"{SequenceID}|{TimeStamp.LocalDateTime:O}|{Level.ToString().ToUpperInvariant()}|{Environment.CurrentManagedThreadId}|{Logger}|{Message}";
            return Exception is null ? line : $"{line} --> {Exception}";
        }
    }
}
