// Stand-in for the MetroLog.MicrosoftExtensions and MetroLog.Net6 packages (not served here): a
// Microsoft.Extensions.Logging provider that appends every event as one line to a log file per
// day in the given folder, deletes files older than RetainDays, and zips the files on request.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using MetroLog.Operators;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MetroLog.MicrosoftExtensions
{
    public class LoggerOptions
    {
        public LogLevel MinLevel { get; set; } = LogLevel.Information;
    }

    public class StreamingFileLoggerOptions : LoggerOptions
    {
        public string FolderPath { get; set; }
        public int RetainDays { get; set; } = 30;
    }

    public static partial class LoggingBuilderExtensions
    {
        public static ILoggingBuilder AddStreamingFileLogger(this ILoggingBuilder builder, Action<StreamingFileLoggerOptions> configure)
        {
            var options = new StreamingFileLoggerOptions();
            configure?.Invoke(options);

            var provider = new StreamingFileLoggerProvider(options);
            LogOperatorRetriever.Instance.AddOperator(provider);
            builder.Services.AddSingleton<ILoggerProvider>(provider);
            return builder;
        }
    }

    class StreamingFileLoggerProvider : ILoggerProvider, ILogCompressor
    {
        readonly StreamingFileLoggerOptions _options;
        readonly object _sync = new();
        StreamWriter _writer;
        string _writerPath;

        public StreamingFileLoggerProvider(StreamingFileLoggerOptions options)
        {
            _options = options;
        }

        public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

        void Write(LogEventInfo info)
        {
            lock (_sync)
            {
                var path = Path.Combine(_options.FolderPath, $"Log - {info.TimeStamp.LocalDateTime:yyyyMMdd}.log");
                if (_writerPath != path)
                {
                    _writer?.Dispose();
                    Directory.CreateDirectory(_options.FolderPath);
                    DeleteExpiredFiles();
                    var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    _writer = new StreamWriter(stream) { AutoFlush = true };
                    _writerPath = path;
                }
                _writer.WriteLine(info.ToString());
            }
        }

        void DeleteExpiredFiles()
        {
            foreach (var file in new DirectoryInfo(_options.FolderPath).GetFiles("*.log"))
            {
                if (file.LastWriteTime < DateTime.Now.AddDays(-_options.RetainDays))
                    file.Delete();
            }
        }

        public Task<MemoryStream> GetCompressedLogs()
        {
            var result = new MemoryStream();
            lock (_sync)
            {
                using var zip = new ZipArchive(result, ZipArchiveMode.Create, leaveOpen: true);
                if (Directory.Exists(_options.FolderPath))
                {
                    foreach (var file in Directory.GetFiles(_options.FolderPath, "*.log"))
                    {
                        using var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                        using var entry = zip.CreateEntry(Path.GetFileName(file)).Open();
                        source.CopyTo(entry);
                    }
                }
            }
            result.Position = 0;
            return Task.FromResult(result);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _writer?.Dispose();
                _writer = null;
                _writerPath = null;
            }
        }

        class Logger : ILogger
        {
            readonly StreamingFileLoggerProvider _provider;
            readonly string _category;

            public Logger(StreamingFileLoggerProvider provider, string category)
            {
                _provider = provider;
                _category = category;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= _provider._options.MinLevel;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                    _provider.Write(new LogEventInfo(logLevel, _category, formatter(state, exception), exception));
            }
        }
    }
}
