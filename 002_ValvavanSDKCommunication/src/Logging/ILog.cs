using System;

namespace Valvavan.SDK.Communication.Logging
{
    public enum LogErrorSeverity
    {
        Debug,
        Information,
        Error,
    }

    public interface ILog
    {
        void WriteLine(string source, string message, LogErrorSeverity severity, string stackTrace);
        void WriteLine(string source, Exception ex, LogErrorSeverity severity);
        void WriteLine(string source, string message, Exception ex, LogErrorSeverity severity);
        void WriteDebugLine(string source, string message, LogErrorSeverity severity);
        void WriteDebugLine(string source, Exception ex, LogErrorSeverity severity);
        void WriteDebugLine(string source, string message, Exception ex, LogErrorSeverity severity);
    }
}
