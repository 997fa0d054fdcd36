/*
 * Binds a fixed source name to an ILog so callers pass only the message or exception. The
 * WriteLine overloads wrap each call in a catch-all, so a failing or null sink never throws to the
 * caller. The WriteDebugLine overloads carry [Conditional("DEBUG")], so their calls are dropped
 * from callers compiled without DEBUG. They also catch nothing.
 */
using System;

namespace Valvavan.SDK.Communication.Logging
{
    public class Logger
    {
        protected readonly string _source;
        protected readonly ILog _log;

        public Logger(string source, ILog log)
        {
            _source = source;
            _log = log;
        }

        public ILog Log => _log;
        public string Source => _source;

        public void WriteLine(string message, LogErrorSeverity severity = LogErrorSeverity.Information)
        {
            // The catch-all also covers a null _log, since the constructor accepts one without
            // checking it.
            try
            {
                _log.WriteLine(_source, message, severity, null);
            }
            catch 
            { }
        }

        public void WriteLine(Exception ex, LogErrorSeverity severity = LogErrorSeverity.Error)
        {
            try
            {
                _log.WriteLine(_source, ex, severity);
            }
            catch 
            { }

        }

        /// <summary>
        /// Unlike the message-only overload, this one defaults to Error severity.
        /// </summary>
        public void WriteLine(string message, Exception ex, LogErrorSeverity severity = LogErrorSeverity.Error)
        {
            try
            {
                _log.WriteLine(_source, message, ex, severity);
            }
            catch 
            { }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void WriteDebugLine(string message, LogErrorSeverity severity = LogErrorSeverity.Debug)
        {
            _log.WriteDebugLine(_source, message, severity);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void WriteDebugLine(Exception ex, LogErrorSeverity severity = LogErrorSeverity.Debug)
        {
            _log.WriteDebugLine(_source, ex, severity);

        }

        /// <summary>
        /// Unlike the other two debug overloads, this one defaults to Error rather than Debug
        /// severity.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void WriteDebugLine(string message, Exception ex, LogErrorSeverity severity = LogErrorSeverity.Error)
        {
            _log.WriteDebugLine(_source, message, ex, severity);
        }
    }
}
