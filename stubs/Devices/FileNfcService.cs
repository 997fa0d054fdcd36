// Stands in for the iOS NfcService (CoreNFC and an NTAG21x tag held to the phone): the tag is a file,
// nfc-tag.json beside the app's data folder, that holds the tag's model, its NDEF URI record and its
// password protection. A tag is always in reach; a missing file is a blank NTAG215.
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneZa.Interfaces.Services;
using CyneZa.Models.NFC;
using Microsoft.Maui.Storage;

namespace CyneZa.StandIns
{
    public sealed class FileNfcService : INativeNfcService
    {
        /// <summary>What the tag holds. Auth0 0xFF means no page is password-protected.</summary>
        private sealed class Tag
        {
            [JsonConverter(typeof(JsonStringEnumConverter))]
            public NtagModel Model { get; set; } = NtagModel.NTAG215;
            public string Url { get; set; }
            public string NdefType { get; set; }
            public string NdefPayload { get; set; }
            public string Password { get; set; } = "FFFFFFFF";
            public byte Auth0 { get; set; } = 0xFF;
        }

        private static string TagPath => Path.Combine(Path.GetDirectoryName(FileSystem.AppDataDirectory)!, "nfc-tag.json");

        private static readonly (string Prefix, byte Code)[] UriPrefixes =
        {
            ("http://www.", 0x01), ("https://www.", 0x02), ("http://", 0x03), ("https://", 0x04), ("tel:", 0x05), ("mailto:", 0x06),
        };

        public NfcStatus NfcStatus => NfcStatus.Enabled;

        public Task<NtagModel> GetNtagModelAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Read(cancellationToken).Model);
        }

        public Task<bool> IsPasswordProtectedAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Read(cancellationToken).Auth0 != 0xFF);
        }

        public Task<bool> RemovePasswordAsync(byte[] password, CancellationToken cancellationToken = default)
        {
            if (password == null || password.Length != 4)
                throw new ArgumentException("Password must be 4 bytes.", nameof(password));

            var tag = Read(cancellationToken);
            // PWD_AUTH: only the tag's own password opens it.
            if (tag.Password != Convert.ToHexString(password))
            {
                Say("authentication failed");
                return Task.FromResult(false);
            }

            tag.Auth0 = 0xFF;
            Write(tag);
            return Task.FromResult(true);
        }

        public Task<bool> SetPasswordAsync(byte[] password, CancellationToken cancellationToken = default)
        {
            if (password == null || password.Length != 4)
                throw new ArgumentException("Password must be 4 bytes.", nameof(password));

            var tag = Read(cancellationToken);
            tag.Password = Convert.ToHexString(password);
            // AUTH0 0xE5 makes the password effective, as the iOS service writes it.
            tag.Auth0 = 0xE5;
            Write(tag);
            return Task.FromResult(true);
        }

        public Task SendUrlAsync(string url, string alertMessage = "", CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(url);
            if (url.Length == 0)
                throw new ArgumentException("The URL is empty.", nameof(url));

            // The URI record: one identifier code byte, then the rest of the URL in UTF-8.
            var (prefix, code) = UriPrefixes.FirstOrDefault(p => url.StartsWith(p.Prefix));
            var rest = Encoding.UTF8.GetBytes(prefix is null ? url : url[prefix.Length..]);
            var payload = new byte[1 + rest.Length];
            payload[0] = code;
            rest.CopyTo(payload, 1);

            var tag = Read(cancellationToken);
            // A protected tag refuses the write; as on iOS, the task still completes.
            if (tag.Auth0 != 0xFF)
            {
                Say("the write was refused: the tag is password-protected");
                return Task.CompletedTask;
            }

            tag.Url = url;
            tag.NdefType = "U";
            tag.NdefPayload = Convert.ToHexString(payload);
            Write(tag);
            Say(string.IsNullOrEmpty(alertMessage) ? $"wrote {url}" : alertMessage);
            return Task.CompletedTask;
        }

        public void DisposeConnectedTag(bool isSuccess, string resultMessage)
        {
            Say(resultMessage ?? (isSuccess ? "Success" : "Failed"));
        }

        private static Tag Read(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return File.Exists(TagPath) ? JsonSerializer.Deserialize<Tag>(File.ReadAllText(TagPath)) ?? new Tag() : new Tag();
        }

        private static void Write(Tag tag)
        {
            File.WriteAllText(TagPath, JsonSerializer.Serialize(tag, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static void Say(string message) => Console.WriteLine($"  [phone] NFC tag ({TagPath}): {message}");
    }
}
