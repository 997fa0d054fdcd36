// Stand-in for the MetroLog.MicrosoftExtensions and MetroLog.Net6 packages (not served here): a
// Microsoft.Extensions.Logging provider that keeps the last lines logged in memory (MetroLog's
// log page shows them on a phone).
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MetroLog.MicrosoftExtensions
{
    public class InMemoryLoggerOptions : LoggerOptions
    {
    }

    public static partial class LoggingBuilderExtensions
    {
        public static ILoggingBuilder AddInMemoryLogger(this ILoggingBuilder builder, Action<InMemoryLoggerOptions> configure)
        {
            var options = new InMemoryLoggerOptions();
            configure?.Invoke(options);

            builder.Services.AddSingleton<ILoggerProvider>(new InMemoryLoggerProvider(options));
            return builder;
        }
    }

    class InMemoryLoggerProvider : ILoggerProvider
    {
        const int MaxLines = 1024;

        readonly InMemoryLoggerOptions _options;
        readonly Queue<string> _lines = new();

        public InMemoryLoggerProvider(InMemoryLoggerOptions options)
        {
            _options = options;
        }

        public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

        void Add(LogEventInfo info)
        {
            lock (_lines)
            {
                _lines.Enqueue(info.ToString());
                if (_lines.Count > MaxLines)
                    _lines.Dequeue();
            }
        }

        public void Dispose()
        {
        }

        class Logger : ILogger
        {
            readonly InMemoryLoggerProvider _provider;
            readonly string _category;

            public Logger(InMemoryLoggerProvider provider, string category)
            {
                _provider = provider;
                _category = category;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= _provider._options.MinLevel;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                    _provider.Add(new LogEventInfo(logLevel, _category, formatter(state, exception), exception));
            }
        }
    }
}
