using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Security.Tests.Host
{
    /// <summary>
    /// The server stand-in (stubs/ServerStandIn) run as a child process on a free loopback port (or the one given,
    /// e.g. 443 for the workstation jobs). <see cref="CommandAsync"/> types one operator command and returns what it
    /// printed. Use in a test class of <see cref="PhoneCollection"/>.
    /// </summary>
    public sealed class ServerSession : IDisposable
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(90);
        private readonly HostProcess _host;
        private readonly string _temp;
        private int _seen;

        public int Port { get; }

        /// <summary>https://127.0.0.1[:PORT], as the server puts it in its QR texts.</summary>
        public string BaseUrl => Port == 443 ? "https://127.0.0.1" : $"https://127.0.0.1:{Port}";

        /// <summary>The CA bundle with the server's self-signed certificate (the phone's SSL_CERT_FILE).</summary>
        public string TrustBundle { get; private set; } = "";

        /// <summary>The QR/link text of the last request printed (what the phone scans or opens).</summary>
        public string? Qr { get; private set; }

        /// <summary>Everything the server printed so far (operator output and its "[server] ..." log).</summary>
        public string Output => _host.Output;

        private ServerSession(int port)
        {
            Port = port;
            // The server keeps its certificate in its temporary folder: each session makes its own, from scratch.
            _temp = Path.Combine(Path.GetTempPath(), "server-session-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_temp);
            _host = new HostProcess("ServerStandIn.dll", ["--port", port.ToString()], new Dictionary<string, string> { ["TMPDIR"] = _temp });
        }

        public static async Task<ServerSession> StartAsync(int port = 0)
        {
            var server = new ServerSession(port > 0 ? port : FreePort());
            try
            {
                var line = await server._host.WaitForLineAsync(0, l => l.Contains("SSL_CERT_FILE="), StartTimeout, "the server to listen");
                server.TrustBundle = server._host.Lines(line, line + 1).Split("SSL_CERT_FILE=")[1].Trim();
                // The operator console starts with its help, which ends with the "list" command.
                await server._host.WaitForLineAsync(line, l => l.TrimStart().StartsWith("list "), StartTimeout, "the operator console");
                server._seen = server._host.LineCount;
            }
            catch
            {
                server.Dispose();
                throw;
            }
            return server;
        }

        /// <summary>Types one operator command and returns its output (with the QR text of a request, also kept in <see cref="Qr"/>).</summary>
        public async Task<string> CommandAsync(string operatorCommand)
        {
            var from = _host.LineCount;
            _host.Send(operatorCommand.Trim());
            // Each command prints at once; the "[server] ..." lines are the log of the phone's requests.
            await _host.WaitForLineAsync(from, l => !l.StartsWith("[server]"), TimeSpan.FromSeconds(30), $"the output of \"{operatorCommand}\"");
            await _host.WaitQuietAsync(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(5));
            var output = _host.Lines(from, _host.LineCount);
            _seen = _host.LineCount;
            if (QrOf(output) is { } qr)
                Qr = qr;
            return output;
        }

        /// <summary>Waits until the server prints a line containing <paramref name="text"/> (from the last command on); returns the line.</summary>
        public async Task<string> WaitForAsync(string text, TimeSpan? timeout = null)
        {
            var line = await _host.WaitForLineAsync(_seen, l => l.Contains(text, StringComparison.Ordinal), timeout ?? TimeSpan.FromSeconds(30), $"\"{text}\" from the server");
            return _host.Lines(line, line + 1);
        }

        /// <summary>The QR text in an operator command's output (the part after "QR: "), or null.</summary>
        public static string? QrOf(string output) =>
            Regex.Matches(output, @"^QR: (\S+)", RegexOptions.Multiline).LastOrDefault()?.Groups[1].Value;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _host.Dispose();
            try { Directory.Delete(_temp, recursive: true); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
    }
}
