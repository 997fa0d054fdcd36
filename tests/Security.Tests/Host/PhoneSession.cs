using Microsoft.Data.Sqlite;

namespace Security.Tests.Host
{
    /// <summary>
    /// The app on the phone host (stubs/PhoneHost), run as a child process on its own data folder (a fresh
    /// temporary one unless given), as a user runs it: <see cref="RunAsync"/> sends one command (tap N|TEXT,
    /// type, toggle, scan, link, back, resume, wait, ...) and returns what was printed up to the screen after it.
    /// The host prints that screen once the main thread is quiet, while work off it (a server call, a key) may still
    /// run: <see cref="WaitForAsync"/> waits for what is to come. Use in a test class of <see cref="PhoneCollection"/>.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        private const string Ready = "  [phone] ready";
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(90);

        private readonly bool _ownsFolder;
        private HostProcess _host;
        private int _shownFrom;

        /// <summary>Time one command may take before <see cref="RunAsync"/> fails (the host settles for up to 10 s).</summary>
        public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>The phone's data folder (preferences, secure storage, app files).</summary>
        public string DataFolder { get; }

        public ServerSession? Server { get; }

        /// <summary>The screen as last printed (after the last command, or as it changed on its own since).</summary>
        public string Screen
        {
            get
            {
                var lines = _host.Lines(_shownFrom, _host.LineCount).Split('\n');
                // A screen that changed on its own is printed again after this line.
                var changed = Array.FindLastIndex(lines, l => l.Trim() == "(the screen changed)");
                return string.Join("\n", lines.Skip(changed + 1).Where(l => l != Ready));
            }
        }

        /// <summary>Everything the phone host printed so far.</summary>
        public string Output => _host.Output;

        private PhoneSession(string dataFolder, bool ownsFolder, ServerSession? server)
        {
            DataFolder = dataFolder;
            _ownsFolder = ownsFolder;
            Server = server;
        }

        /// <summary>
        /// Starts the app on <paramref name="dataFolder"/> (a new temporary folder when null) and waits for its first
        /// screen. With a <paramref name="server"/>, the phone trusts the server's certificate.
        /// </summary>
        public static async Task<PhoneSession> StartAsync(ServerSession? server = null, string? dataFolder = null)
        {
            var owns = dataFolder == null;
            dataFolder ??= Path.Combine(Path.GetTempPath(), "phone-session-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            var session = new PhoneSession(dataFolder, owns, server);
            try
            {
                await session.LaunchAsync();
            }
            catch
            {
                session.Dispose();
                throw;
            }
            return session;
        }

        private async Task LaunchAsync()
        {
            var environment = new Dictionary<string, string>();
            if (Server?.TrustBundle is { } bundle)
                environment["SSL_CERT_FILE"] = bundle;
            _host = new HostProcess("PhoneHost.dll", ["--data", DataFolder], environment, withTestsRuntime: true);
            await _host.WaitForLineAsync(0, l => l == Ready, StartTimeout, "the app's first screen");
            _shownFrom = 0;
        }

        /// <summary>Sends one command and returns what the phone printed for it, ending with the screen after it settled.</summary>
        public async Task<string> RunAsync(string command)
        {
            command = command.Trim();
            var from = _host.LineCount;
            _host.Send(command);
            var echo = await _host.WaitForLineAsync(from, l => l == "> " + command, CommandTimeout, $"the command \"{command}\"");
            var ready = await _host.WaitForLineAsync(echo + 1, l => l == Ready, CommandTimeout, $"the screen after \"{command}\"");
            _shownFrom = echo + 1;
            return _host.Lines(echo + 1, ready);
        }

        /// <summary>Lets the app run (a second at a time) until the screen contains <paramref name="text"/>; returns the screen.</summary>
        public async Task<string> WaitForAsync(string text, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (!Screen.Contains(text, StringComparison.Ordinal))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"the screen did not show \"{text}\"; it shows:\n{Screen}");
                await RunAsync("wait 1");
            }
            return Screen;
        }

        /// <summary>From the first screen of a new phone, goes through the onboarding to the registration scanner.</summary>
        public async Task ToScannerAsync()
        {
            await WaitForAsync("== OnboardingPage");
            for (var slide = 2; slide <= 4; slide++)
                await RunAsync("tap Next");
            await RunAsync("tap Start");
            await RunAsync("tap Got it");
        }

        /// <summary>Taps the PIN keys, digit by digit.</summary>
        public async Task EnterPinAsync(string pin)
        {
            foreach (var digit in pin)
                await RunAsync($"tap \"{digit}\"");
        }

        /// <summary>
        /// Registers a new phone with the request that <paramref name="operatorCommand"/> makes the server print: scanned
        /// from the onboarding (or, <paramref name="byLink"/>, opened as a link on it), confirmed, and the PIN set
        /// twice; ends on the biometrics step.
        /// </summary>
        public async Task RegisterAsync(string operatorCommand, string pin, bool byLink = false)
        {
            if (!byLink)
                await ToScannerAsync();
            else
                await WaitForAsync("== OnboardingPage");
            await Server!.CommandAsync(operatorCommand);
            await RunAsync((byLink ? "link " : "scan ") + Server.Qr);
            await WaitForAsync("Register this phone");
            // The confirm button is the image button under the "Confirm" label.
            await RunAsync("tap 4");
            foreach (var page in new[] { "== SetPinPage", "== ConfirmPinPage" })
            {
                await WaitForAsync(page);
                await EnterPinAsync(pin);
            }
            await WaitForAsync("== BiometricEnablingPage");
        }

        /// <summary>The number the query counts in the app's database.</summary>
        public long Count(string sql)
        {
            using var db = new SqliteConnection($"Data Source={Path.Combine(DataFolder, "AppData", "valvavan.db")};Mode=ReadOnly;Pooling=False");
            db.Open();
            using var query = new SqliteCommand(sql, db);
            return (long)query.ExecuteScalar()!;
        }

        /// <summary>Closes the app ("quit") and starts it again on the same data folder; returns the first screen.</summary>
        public async Task<string> RestartAsync()
        {
            _host.Stop("quit", TimeSpan.FromSeconds(20));
            _host.Dispose();
            await LaunchAsync();
            return Screen;
        }

        public void Dispose()
        {
            _host?.Stop("quit", TimeSpan.FromSeconds(10));
            _host?.Dispose();
            if (_ownsFolder)
            {
                try { Directory.Delete(DataFolder, recursive: true); }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
            }
        }
    }
}
