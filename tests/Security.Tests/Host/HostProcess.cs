using System.Diagnostics;
using System.Text;

namespace Security.Tests.Host
{
    /// <summary>
    /// One stand-in program (phone host or server stand-in) run as a child process from the test's output folder:
    /// its output is kept line by line, commands go to its standard input, and it is killed on dispose.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new();
        private readonly StringBuilder _errors = new();
        private readonly SemaphoreSlim _changed = new(0);
        private bool _exited;

        public HostProcess(string dll, IEnumerable<string> args, IDictionary<string, string>? environment = null, bool withTestsRuntime = false)
        {
            var path = Path.Combine(AppContext.BaseDirectory, dll);
            if (!File.Exists(path))
                throw new FileNotFoundException($"{dll} is not beside the tests (ProjectReference in Security.Tests.csproj)", path);
            var start = new ProcessStartInfo(DotnetHost()) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            if (withTestsRuntime)
            {
                // The program's own runtimeconfig names only the frameworks it needs, while the tests' output folder
                // leaves out what the tests' frameworks (ASP.NET Core, for the server) hold: it runs on the tests' ones.
                var tests = Path.Combine(AppContext.BaseDirectory, typeof(HostProcess).Assembly.GetName().Name!);
                start.ArgumentList.Add("exec");
                start.ArgumentList.Add("--runtimeconfig");
                start.ArgumentList.Add(tests + ".runtimeconfig.json");
                start.ArgumentList.Add("--depsfile");
                start.ArgumentList.Add(tests + ".deps.json");
            }
            start.ArgumentList.Add(path);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            if (environment != null)
                foreach (var (name, value) in environment)
                    start.Environment[name] = value;
            _process = new Process { StartInfo = start, EnableRaisingEvents = true };
            _process.OutputDataReceived += (_, e) => Add(e.Data);
            _process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_lines) _errors.AppendLine(e.Data); };
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>Everything the program printed so far (standard error at the end).</summary>
        public string Output
        {
            get { lock (_lines) return string.Join("\n", _lines) + (_errors.Length > 0 ? "\n[stderr]\n" + _errors : ""); }
        }

        public int LineCount { get { lock (_lines) return _lines.Count; } }

        public string Lines(int from, int to)
        {
            lock (_lines) return string.Join("\n", _lines.Skip(from).Take(to - from));
        }

        public void Send(string line)
        {
            try
            {
                _process.StandardInput.WriteLine(line);
                _process.StandardInput.Flush();
            }
            catch (IOException e)
            {
                throw new InvalidOperationException($"the program ended before \"{line}\"; its output:\n{Tail()}", e);
            }
        }

        /// <summary>
        /// Waits until a line from <paramref name="from"/> on passes <paramref name="match"/>; returns its index.
        /// Fails with the program's output when it ends or the time runs out first.
        /// </summary>
        public async Task<int> WaitForLineAsync(int from, Func<string, bool> match, TimeSpan timeout, string what)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                bool exited;
                lock (_lines)
                {
                    for (var i = from; i < _lines.Count; i++)
                        if (match(_lines[i]))
                            return i;
                    from = _lines.Count;
                    exited = _exited;
                }
                var left = end - DateTime.UtcNow;
                if (exited || left <= TimeSpan.Zero)
                    throw new TimeoutException($"{(exited ? "the program ended" : "timed out")} waiting for {what}; its output:\n{Tail()}");
                await _changed.WaitAsync(left < TimeSpan.FromSeconds(1) ? left : TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>Waits until no line has come for <paramref name="quiet"/> (or <paramref name="max"/> has passed).</summary>
        public async Task WaitQuietAsync(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end && await _changed.WaitAsync(quiet))
            {
            }
        }

        private string Tail()
        {
            var all = Output;
            return all.Length > 6000 ? "..." + all[^6000..] : all;
        }

        private void Add(string? line)
        {
            lock (_lines)
            {
                if (line == null)
                    _exited = true;
                else
                    _lines.Add(line);
            }
            _changed.Release();
        }

        /// <summary>Sends <paramref name="quit"/> (when given) and closes the input, then kills the program if it is still running.</summary>
        public void Stop(string? quit, TimeSpan grace)
        {
            try
            {
                if (!_process.HasExited)
                {
                    if (quit != null)
                        Send(quit);
                    _process.StandardInput.Close();
                    if (!_process.WaitForExit(grace))
                        _process.Kill(entireProcessTree: true);
                }
                _process.WaitForExit(5000);
            }
            catch (Exception e) when (e is InvalidOperationException or IOException)
            {
                try { _process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
            }
        }

        public void Dispose()
        {
            Stop(null, TimeSpan.Zero);
            _process.Dispose();
        }

        // The dotnet host the tests run under (the SDK names it in DOTNET_HOST_PATH), else the one on the PATH.
        private static string DotnetHost()
        {
            if (Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") is { Length: > 0 } host && File.Exists(host))
                return host;
            var current = Environment.ProcessPath;
            return current != null && Path.GetFileNameWithoutExtension(current) == "dotnet" ? current : "dotnet";
        }
    }
}
