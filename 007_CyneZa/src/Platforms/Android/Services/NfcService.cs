/*
 * Bridges Android NFC to the app's INativeNfcService by enabling foreground dispatch and reader
 * mode while the activity is resumed, then waiting for a tag from either path. ConfigureNfcAdapter
 * must run first, because it builds the pending intent, filters, tech list and reader callback
 * that EnableForegroundDispatch passes on. The first operation to find no tag waits for one and
 * caches it in the static DetectedTag. Later operations reuse that tag until DisposeConnectedTag
 * clears it. The operations write a URI record through Ndef, or read and write configuration pages
 * and send raw commands through MifareUltralight, opening and closing a connection per call.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using CyneZa.Interfaces.Services;
using CyneZa.Models.NFC;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Platforms.Android.Services
{
    public class NfcService : INativeNfcService
    {
        /// <summary>
        /// Captured once when the service is constructed, so the activity used here can differ from
        /// CurrentActivity, which the dispatch methods read at call time; the cast throws if the
        /// current activity is some other type.
        /// </summary>
        readonly MainActivity mainActivity = (MainActivity)Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

        private PendingIntent pendingIntent;
        /// <summary>
        /// Defers the adapter lookup until first use; GetDefaultAdapter yields null on a device
        /// without NFC, which NfcStatus reports as Unavailable and the null-conditional calls below
        /// skip.
        /// </summary>
        private Lazy<NfcAdapter> lazyNfcAdapter = new Lazy<NfcAdapter>(() => NfcAdapter.GetDefaultAdapter(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity));
        private IntentFilter[] writeTagFilters;
        private string[][] techList;
        private ReaderCallback readerCallback;

        private NfcAdapter NfcAdapter => lazyNfcAdapter.Value;

        public NfcStatus NfcStatus
        {
            get
            {
                if (NfcAdapter is not null)
                {
                    if (!NfcAdapter.IsEnabled)
                        return NfcStatus.Disabled;
                    return NfcStatus.Enabled;
                }
                return NfcStatus.Unavailable;
            }
        }

        /// <summary>
        /// Static, so every instance shares the cached tag; ConnectTag fills it and
        /// DisposeConnectedTag empties it.
        /// </summary>
        public static Tag DetectedTag { get; set; }

        /// <summary>
        /// Android only allows foreground dispatch while the activity is in the foreground, so it
        /// is turned on at resume and off at pause; other lifecycle states are ignored.
        /// </summary>
        void Platform_ActivityStateChanged(object sender, ActivityStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case ActivityState.Resumed:
                    EnableForegroundDispatch();
                    break;
                case ActivityState.Paused:
                    DisableForegroundDispatch();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each call adds another ActivityStateChanged subscription, which UnconfigureNfcAdapter
        /// removes one at a time, and replaces the pending intent, filters, tech list and reader
        /// callback.
        /// </summary>
        public void ConfigureNfcAdapter()
        {
            Microsoft.Maui.ApplicationModel.Platform.ActivityStateChanged += Platform_ActivityStateChanged;

            var ndef = new IntentFilter(NfcAdapter.ActionNdefDiscovered);
            var tag = new IntentFilter(NfcAdapter.ActionTagDiscovered);
            var tech = new IntentFilter(NfcAdapter.ActionTechDiscovered);
            ndef.AddCategory(Intent.CategoryDefault);
            tag.AddCategory(Intent.CategoryDefault);
            tech.AddCategory(Intent.CategoryDefault);

            // Foreground dispatch needs a mutable PendingIntent so the system can add the tag
            // extras to the intent it delivers.
            var pendingIntentFlags = PendingIntentFlags.Mutable;

            // SingleTop routes the tag intent to the running MainActivity instead of starting a
            // new one.
            var nfcIntent = new Intent(mainActivity, mainActivity.Class)
                .AddFlags(ActivityFlags.SingleTop);

            pendingIntent = PendingIntent.GetActivity(mainActivity, 0, nfcIntent, pendingIntentFlags);

            // Each inner array is one alternative that a tag must fully support, so a tag with any
            // single one of these eight technologies matches.
            techList = new string[][] { new string[] { "android.nfc.tech.NfcA" },
                                        new string[] { "android.nfc.tech.NfcB" },
                                        new string[] { "android.nfc.tech.NfcF" },
                                        new string[] { "android.nfc.tech.NfcV" },
                                        new string[] { "android.nfc.tech.IsoDep" },
                                        new string[] { "android.nfc.tech.NdefFormatable" },
                                        new string[] { "android.nfc.tech.MifareClassic" },
                                        new string[] { "android.nfc.tech.MifareUltralight" }};

            readerCallback = new ReaderCallback();
            writeTagFilters = new IntentFilter[] { tag, ndef, tech };
        }

        /// <summary>
        /// Turns off both reception paths, mirroring EnableForegroundDispatch; it does nothing when
        /// no adapter exists.
        /// </summary>
        public void DisableForegroundDispatch()
        {
            NfcAdapter?.DisableForegroundDispatch(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity);
            NfcAdapter?.DisableReaderMode(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity);
        }

        public void EnableForegroundDispatch()
        {
            NfcAdapter?.EnableForegroundDispatch(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, pendingIntent, writeTagFilters, techList);
            // Reader mode polls only NfcA and delivers tags to readerCallback, so a tag can arrive
            // either there or through the activity intent; GetDetectedTag waits on both.
            NfcAdapter?.EnableReaderMode(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, readerCallback, NfcReaderFlags.NfcA | NfcReaderFlags.NoPlatformSounds, null);
        }

        public void UnconfigureNfcAdapter()
        {
            Microsoft.Maui.ApplicationModel.Platform.ActivityStateChanged -= Platform_ActivityStateChanged;
        }

        /// <summary>
        /// Returns at once when a tag is already cached. Task.Delay(-1, token) only finishes when
        /// the token is cancelled, so WhenAny tells "tag arrived" apart from "cancelled". With the
        /// default token it waits indefinitely.
        /// </summary>
        private async Task ConnectTag(CancellationToken cancellationToken = default)
        {
            if (DetectedTag == null)
            {
                Task<Tag> tagTask = GetDetectedTag();

                if (tagTask != await Task.WhenAny((Task)tagTask, Task.Delay(-1, cancellationToken)))
                    throw new OperationCanceledException(cancellationToken);

                DetectedTag = await tagTask;
            }
        }

        /// <summary>
        /// Fresh completion sources replace any left over from an earlier, cancelled wait;
        /// whichever of the two sources completes first supplies the tag.
        /// </summary>
        private async Task<Tag> GetDetectedTag()
        {
            mainActivity.NfcTag = new TaskCompletionSource<Tag>();
            readerCallback.NFCTag = new TaskCompletionSource<Tag>();

            Task<Tag> nfcTagTask = await Task.WhenAny(mainActivity.NfcTag.Task, readerCallback.NFCTag.Task);

            // Awaiting the winning task returns its tag, or rethrows its exception if that source
            // failed.
            var tag = await nfcTagTask;

            return tag;
        }

        /// <summary>
        /// Both arguments are ignored; clearing the cache makes the next operation wait for a new
        /// tag.
        /// </summary>
        public void DisposeConnectedTag(bool isSuccess, string resultMessage)
        {
            DetectedTag?.Dispose();
            DetectedTag = null;
        }

        /// <summary>
        /// Returns quietly without writing when the tag has no NDEF support or is read-only.
        /// Cancellation is checked before each blocking step. DetectedTag stays cached afterwards.
        /// </summary>
        public async Task SendUrlAsync(string url, string alertMessage, CancellationToken cancellationToken = default)
        {
            Ndef ndef = null;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                await ConnectTag(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                ndef = Ndef.Get(DetectedTag);

                if (ndef == null)
                    return;

                if (!ndef.IsWritable)
                    return;

                if (!ndef.IsConnected)
                {
                    var connectTask = ndef.ConnectAsync();

                    // Same WhenAny pattern as ConnectTag, so a cancelled token stops the wait even
                    // though ConnectAsync itself takes no token.
                    if (connectTask != await Task.WhenAny(connectTask, Task.Delay(-1, cancellationToken)))
                        throw new OperationCanceledException(cancellationToken);

                    await connectTask;
                }

                cancellationToken.ThrowIfCancellationRequested();

                WriteToTag(ndef, url);
            }
            finally
            {
                if (ndef?.IsConnected == true)
                {
                    ndef.Close();
                    ndef.Dispose();
                }
            }
        }

        private void WriteToTag(Ndef ndef, string url)
        {
            byte prefixByte = 0;
            string urlWithoutPrefix = url;
            // Determine the URL prefix 
            if (url.StartsWith("http://www."))
            {
                prefixByte = 1;
                urlWithoutPrefix = url.Substring(11); // Remove "http://www."
            }
            else if (url.StartsWith("https://www."))
            {
                prefixByte = 2;
                urlWithoutPrefix = url.Substring(12); // Remove "https://www."
            }
            else if (url.StartsWith("http://"))
            {
                prefixByte = 3;
                urlWithoutPrefix = url.Substring(7); // Remove "http://"
            }
            else if (url.StartsWith("https://"))
            {
                prefixByte = 4;
                urlWithoutPrefix = url.Substring(8); // Remove "https://"
            }
            else if (url.StartsWith("tel:"))
            {
                prefixByte = 5;
                urlWithoutPrefix = url.Substring(4); // Remove "tel:"
            }
            else if (url.StartsWith("mailto:"))
            {
                prefixByte = 6;
                urlWithoutPrefix = url.Substring(7); // Remove "mailto:"
            }
            // Convert the URL without the prefix into a byte array
            byte[] urlBytes = Encoding.UTF8.GetBytes(urlWithoutPrefix);

            // Create the payload with the prefix byte and the URL
            byte[] pureUrlBytes = new byte[1 + urlBytes.Length];
            pureUrlBytes[0] = prefixByte; // First byte is the identifier code
            Array.Copy(urlBytes, 0, pureUrlBytes, 1, urlBytes.Length);

            // Create the NDEF record
            NdefRecord ndefRecord = new NdefRecord(NdefRecord.TnfWellKnown, NdefRecord.RtdUri?.ToArray(), System.Array.Empty<byte>(), pureUrlBytes);
            NdefRecord[] ndefRecords = { ndefRecord };
            NdefMessage ndefMessage = new NdefMessage(ndefRecords);

            ndef.WriteNdefMessage(ndefMessage);
        }

        /// <summary>
        /// Protects from page 3 onward with the default auth limit of 0.
        /// </summary>
        public async Task<bool> SetPasswordAsync(byte[] password, CancellationToken cancellationToken = default)
        {
            await ConnectTag(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            return await SetTagPasswordAsync(DetectedTag, password, 0x03, cancellationToken: cancellationToken);
        }
        /// <summary>
        /// Writes the password, clears PACK, updates the configuration byte and then sets AUTH0, in
        /// that order. The checks run before any I/O. A null password throws NullReferenceException
        /// on the length check rather than an ArgumentException.
        /// </summary>
        private async Task<bool> SetTagPasswordAsync(Tag tag, byte[] password, byte startPageToProtect, byte authLimit = 0, CancellationToken cancellationToken = default)
        {
            if (tag == null) throw new ArgumentNullException(nameof(tag));
            if (authLimit > 7) throw new ArgumentOutOfRangeException(nameof(authLimit), "AuthLimit must be between 0 and 7.");
            if (password.Length != 4) throw new ArgumentException("Password must be exactly 4 bytes.", nameof(password));

            MifareUltralight nfc = null;
            try
            {
                // Connects through DetectedTag; the tag argument is only checked for null.
                nfc = await ConnectWithRetryAsync(DetectedTag);
                if (nfc == null) return false;
                cancellationToken.ThrowIfCancellationRequested();

                byte[] packBytes = new byte[4];

                // Write password in the hidden page (passwords can be 4 bytes long)
                await nfc.WritePageAsync(229, password);

                // Clear PACK (page 230)
                await nfc.WritePageAsync(230, packBytes);

                cancellationToken.ThrowIfCancellationRequested();

                // Update the access configuration register (page 228)
                var configPages = await nfc.ReadPagesAsync(228);
                cancellationToken.ThrowIfCancellationRequested();
                // ReadPagesAsync returns four pages, but only the first four bytes, page 228, are
                // edited. Example: 0x85 loses bit 7 to become 0x05, loses the low three bits to
                // become 0x00, then takes authLimit 5 to become 0x05; bits 3–6 are kept.
                byte config0 = configPages[0];
                config0 &= unchecked((byte)~(1 << 7)); // Clear bit 7
                config0 &= unchecked((byte)~0b111); // Clear old authLimit bits
                config0 |= authLimit; // Set new authLimit bits
                var newConfigPage = new byte[] { config0, configPages[1], configPages[2], configPages[3] };
                await nfc.WritePageAsync(228, newConfigPage);

                cancellationToken.ThrowIfCancellationRequested();

                // Protect the memory area
                var authPages = await nfc.ReadPagesAsync(227);
                cancellationToken.ThrowIfCancellationRequested();
                // Only byte 3 of page 227 changes, and it is written last, so the protection range
                // is set after the password and configuration are in place.
                byte authByte = startPageToProtect;

                var newAuthPage = new byte[] { authPages[0], authPages[1], authPages[2], authByte };
                await nfc.WritePageAsync(227, newAuthPage);

                cancellationToken.ThrowIfCancellationRequested();

                return true;
            }
            finally
            {
                if (nfc?.IsConnected == true)
                {
                    nfc.Close();
                    nfc.Dispose();
                }
            }
        }
        /// <summary>
        /// Retries only a SecurityException whose message contains "out of date", after a 100 ms
        /// pause. With two attempts, a first failure waits and retries and a second failure
        /// rethrows. Other exceptions propagate at once, including NotSupportedException when the
        /// tag is not MifareUltralight. The final null is reached only when maxAttempts is 0 or
        /// less.
        /// </summary>
        private async Task<MifareUltralight> ConnectWithRetryAsync(Tag tag, int maxAttempts = 2)
        {
            int attempt = 0;
            while (attempt < maxAttempts)
            {
                MifareUltralight ultralight = null;
                try
                {
                    ultralight = MifareUltralight.Get(tag);
                    if (ultralight == null) throw new System.NotSupportedException();

                    await ultralight.ConnectAsync();
                    return ultralight;
                }
                catch (Java.Lang.SecurityException ex) when (ex.Message.Contains("out of date"))
                {
                    // Closes a half-open connection so the retry starts from a fresh handle.
                    if (ultralight is not null && ultralight.IsConnected)
                        ultralight?.Close();

                    if (attempt < maxAttempts - 1)
                    {
                        await Task.Delay(100);
                        attempt++;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return null; 
        }
        /// <summary>
        /// Reads only AUTH0. Any value other than 0xFF counts as protected, whatever page it names.
        /// </summary>
        public async Task<bool> IsPasswordProtectedAsync(CancellationToken cancellationToken = default)
        {
            await ConnectTag(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            MifareUltralight nfc = null!;
            try
            {
                nfc = await ConnectWithRetryAsync(DetectedTag);
                if (nfc == null) return false;
                cancellationToken.ThrowIfCancellationRequested();

                // AUTH0 (0xFF = no protected pages)
                var authPages = await nfc.ReadPagesAsync(227);

                cancellationToken.ThrowIfCancellationRequested();
                var authByte = authPages[3]; // AUTH0

                if (authByte == 0xFF)
                    return false; // no access restrictions → NOT protected with password at AUTH0

                return true; // protected with password
            }
            finally
            {
                if (nfc?.IsConnected == true)
                {
                    nfc.Close();
                    nfc.Dispose();
                }
            }
        }
        /// <summary>
        /// Sends the single-byte GET_VERSION command and expects an eight-byte reply. Byte 6
        /// selects the model; a missing reply, a reply of another length, or an unlisted byte
        /// yields Unknown. Cancellation is not checked after connecting.
        /// </summary>
        public async Task<NtagModel> GetNtagModelAsync(CancellationToken cancellationToken = default)
        {
            await ConnectTag(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            MifareUltralight nfc = null;
            try
            {
                nfc = await ConnectWithRetryAsync(DetectedTag);
                if (nfc == null) return NtagModel.Unknown;

                byte[] getVersionCommand = new byte[] { 0x60 };
                byte[] versionResponse = await nfc.TransceiveAsync(getVersionCommand);
                if (versionResponse == null || versionResponse.Length != 8)
                    return NtagModel.Unknown;

                byte storageSizeByte = versionResponse[6];

                return storageSizeByte switch
                {
                    0x0F => NtagModel.NTAG213,
                    0x11 => NtagModel.NTAG215,
                    0x13 => NtagModel.NTAG216,
                    _ => NtagModel.Unknown
                };

            }
            finally
            {
                if (nfc?.IsConnected == true)
                {
                    nfc.Close();
                    nfc.Dispose();
                }
            }
        }
        /// <summary>
        /// The password check runs only after a tag has been obtained, so a bad or null password
        /// still waits for a tag first.
        /// </summary>
        public async Task<bool> RemovePasswordAsync(byte[] password, CancellationToken cancellationToken = default)
        {
            await ConnectTag(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (password?.Length != 4)
            {
                throw new ArgumentException("Password must be 4 characters.", nameof(password));
            }

            MifareUltralight nfc = null;
            try
            {
                nfc = await ConnectWithRetryAsync(DetectedTag);
                if (nfc == null) return false;
                // Authentication is required to change the memory protection settings
                cancellationToken.ThrowIfCancellationRequested();

                // The PWD_AUTH frame is the command byte followed by the four password bytes, five
                // bytes in total.
                byte[] authCommand = new byte[5];
                authCommand[0] = 0x1B; // PWD_AUTH command
                Array.Copy(password, 0, authCommand, 1, 4);

                try
                {
                    byte[] authResponse = await nfc.TransceiveAsync(authCommand);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Failing to authenticate throws, except when the tag is lost, which returns
                    // false before any page is changed.
                    if (authResponse == null)
                    {
                        throw new Exception("No response from tag during authentication.");
                    }

                    if (authResponse.Length == 1 && authResponse[0] == 0x00)
                    {
                        throw new Exception("Tag returned an error response during authentication. Invalid password may be...");
                    }
                }
                catch (TagLostException)
                {
                    return false;
                }

                // Set AUTH0 to 0xFF (protection disabled)
                // Read page 227 for the authorization settings (configuration page with AUTH0)
                var authPages = await nfc.ReadPagesAsync(227);

                // Overwrite the 4th byte (index 3) with 0xFF to disable the protection
                byte[] newAuthPage = new byte[] { authPages[0], authPages[1], authPages[2], 0xFF };
                // Protection is switched off first, before pages 228–230 are rewritten.
                await nfc.WritePageAsync(227, newAuthPage);

                // Clear the PROT bit and the authLimit bits in the access configuration
                var configPages = await nfc.ReadPagesAsync(228);

                // Clears the same bits that SetTagPasswordAsync sets, leaving the auth limit at 0.
                byte config0 = configPages[0];
                config0 &= unchecked((byte)~(1 << 7));     // Clear PROT bit 7
                config0 &= unchecked((byte)~0b111); // Clear old authLimit bits

                byte[] newConfigPage = new byte[] { config0, configPages[1], configPages[2], configPages[3] };
                await nfc.WritePageAsync(228, newConfigPage);

                // Clear the hidden password page and PACK
                byte[] zeroes = new byte[4];
                // Zeroes the password and PACK pages so no old password remains on the tag.
                await nfc.WritePageAsync(229, zeroes); // hidden page
                await nfc.WritePageAsync(230, zeroes); // PACK

                return true;
            }
            finally
            {
                if (nfc?.IsConnected == true)
                {
                    nfc.Close();
                    nfc.Dispose();
                }
            }
        }
        public async Task OpenNFCSettingsAsync()
        {
            // The NFC settings action is used from SDK level 16 onward; older devices open the
            // wireless settings. The method completes synchronously, and does nothing when
            // mainActivity is null.
            Intent intent = (int)global::Android.OS.Build.VERSION.SdkInt >= 16
                               ? new Intent(global::Android.Provider.Settings.ActionNfcSettings)
                               : new Intent(global::Android.Provider.Settings.ActionWirelessSettings);

            mainActivity?.StartActivity(intent);
        }
    }
}
