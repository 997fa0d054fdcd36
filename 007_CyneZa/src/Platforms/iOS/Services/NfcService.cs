using CoreFoundation;
using CoreNFC;
using Foundation;
using CyneZa.Models.NFC;
using CyneZa.Platforms.iOS.Utils;
using System.Text;

namespace CyneZa.Platforms.iOS.Services;

public class NfcService : NSObject, Interfaces.Services.INativeNfcService, INFCTagReaderSessionDelegate
{
    private NFCTagReaderSession _session;
    private TaskCompletionSource<bool> _operationTcs;
    private Func<INFCMiFareTag, Task<bool>> _tagOperation;
    private INFCMiFareTag _miFareTag;

    public NfcStatus NfcStatus
    {
        get
        {
            // Only Unavailable or Enabled is ever reported.
            if (!NFCReaderSession.ReadingAvailable)
                return NfcStatus.Unavailable;

            return NfcStatus.Enabled;
        }
    }

    private Task<bool> StartSessionAndWaitForCompletion(Func<INFCMiFareTag, Task<bool>> operation, string alertMessage, CancellationToken cancellationToken)
    {
        if (!NFCReaderSession.ReadingAvailable)
        {
            throw new Exception("NFC reading is not available on this device.");
        }

        // A session and connected tag left from an earlier call are reused directly: no new scan,
        // and the alert message and cancellation token are ignored. Call DisposeConnectedTag to
        // force a fresh scan.
        if (_session != null && _miFareTag != null)
        {
            return operation(_miFareTag);
        }

        _tagOperation = operation;
        _operationTcs = new TaskCompletionSource<bool>();
        var operationTcs = _operationTcs;

        // Cancelling invalidates the session. Whichever of this callback and DidInvalidate
        // completes the task first wins.
        var registration = cancellationToken.Register(() =>
        {
            if (operationTcs.Task.IsCompleted)
                return;
            _session?.InvalidateSession();
            operationTcs.TrySetCanceled();
        });
        operationTcs.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);

        // Polls only ISO 14443 tags and routes callbacks to this object.
        _session = new NFCTagReaderSession(NFCPollingOption.Iso14443, this, null)
        {
            AlertMessage = string.IsNullOrEmpty(alertMessage)
                           ? Localization.LocalizedResources.Instance["NfcProgrammingPage.DefaultDescription"]
                           : alertMessage
        };


        _session.BeginSession();

        return _operationTcs.Task;
    }


    #region Delegates

    [Preserve(Conditional = true)]
    public async void DidDetectTags(NFCTagReaderSession session, INFCTag[] tags)
    {
        // Only the first MiFare tag is used, and other tag types are ignored. With none present,
        // the session ends and the task faults with NotSupportedException.
        _miFareTag = tags.FirstOrDefault(t => t.Type == NFCTagType.MiFare)?.AsNFCMiFareTag;

        if (_miFareTag == null)
        {
            session.InvalidateSession("Tag is not a compatible MIFARE tag.");
            _operationTcs?.TrySetException(new NotSupportedException());
            return;
        }

        try
        {
            await session.ConnectAsync(_miFareTag);

            if (_tagOperation != null)
            {
                var operationResult = await _tagOperation(_miFareTag);
                // On success the session is not invalidated, so the tag stays connected for
                // follow-up operations until DisposeConnectedTag runs.
                _operationTcs?.TrySetResult(operationResult);
            }
        }
        catch (NSErrorException ex)
        {
            session.InvalidateSession(ex.Error.LocalizedDescription);
            // Failures complete the task with false rather than an exception. The invalidation
            // then raises DidInvalidate, whose TrySetException has no effect because the task is
            // already complete.
            _operationTcs?.TrySetResult(false);
        }
        catch (Exception ex)
        {
            session.InvalidateSession($"An error occurred: {ex.Message}");
            _operationTcs?.TrySetResult(false);
        }
    }

    [Preserve(Conditional = true)]
    public void DidInvalidate(NFCTagReaderSession session, NSError error)
    {
        // This also fires after a normal invalidation, where the Try calls do nothing. Only an
        // invalidation before completion surfaces as an exception.
        if (error.Code == (long)NFCReaderError.ReaderSessionInvalidationErrorUserCanceled)
        {
            _operationTcs?.TrySetException(new OperationCanceledException());
        }
        else
        {
            _operationTcs?.TrySetException(new NSErrorException(error));
        }
    }

    #endregion


    #region Programming Operations

    public async Task<NtagModel> GetNtagModelAsync(CancellationToken cancellationToken = default)
    {
        NtagModel result = NtagModel.Unknown;

        // The closure stores the model in result, and the returned flag decides whether it is
        // used.
        var success = await StartSessionAndWaitForCompletion(
            async (tag) =>
            {
                var cmdReade = NSData.FromArray(new byte[] { 0x60 /* 0x60 - Get version */ });

                var (response, error) = await tag.SendMiFareCommandAsync(cmdReade);

                // Verify the response data
                if (response == null || response.Length != 8)
                {
                    return false;
                }

                // Storage size byte of the version data
                byte tagModelByte = response[6];

                NtagModel model;
                switch (tagModelByte)
                {
                    case 0x0F: // 15 - NXP 213
                        model = NtagModel.NTAG213;
                        break;
                    case 0x11: // 17 - NXP 215
                        model = NtagModel.NTAG215;
                        break;
                    case 0x13: // 19 - NXP 216
                        model = NtagModel.NTAG216;
                        break;
                    default:
                        model = NtagModel.Unknown;
                        break;
                }

                result = model;
                return true;
            },
            alertMessage: string.Empty,
            cancellationToken);

        // If the command or the session fails, the model is Unknown.
        return success ? result : NtagModel.Unknown;
    }


    /// <remarks>
    /// Method description:
    /// We read the configuration starting at page 0xE3, and then determine if the password is set.
    /// 1. We send a command to read the 0xE3 page.
    /// 2. If the response holds data, the AUTH0 byte tells whether the password is set.
    /// 3. If the response contains an error (e.g., no data), we assume the password is not set.
    /// </remarks>
    public Task<bool> IsPasswordProtectedAsync(CancellationToken cancellationToken = default)
    {
        return StartSessionAndWaitForCompletion(
            async (tag) =>
            {
                // Command to read page 0xE3 which contains AUTH0
                var readCommand = NSData.FromArray(new byte[] { 0x30, 0xE3 });

                var (response, error) = await tag.SendMiFareCommandAsync(readCommand);

                // If the read failed, the tag is treated as not protected
                if (response == null || response.Length < 4)
                {
                    return false;
                }

                try
                {
                    // Convert the response data to a byte array
                    Byte[] resultBytes = response.ToArray();

                    // Check if the 4th byte (AUTH0) is set to 0xFF
                    byte auth0 = resultBytes[3];

                    // If AUTH0 is 0xFF, the password is disabled
                    var isPasswordSet = auth0 != 0xFF;

                    return isPasswordSet;
                }
                catch (NSErrorException)
                {
                    return true;
                }
            },
            alertMessage: string.Empty,
            cancellationToken);
    }


    /// <remarks>
    /// Method description:
    /// To remove the protection, authenticate with the PWD and disable AUTH0.
    /// 1. Send the PWD_AUTH command (0x1B) with the PWD.
    /// 2. If authentication succeeds, read the configuration page 0xE3.
    /// 3. Write the page back with AUTH0 set to 0xFF, which disables the password protection.
    /// </remarks>
    public Task<bool> RemovePasswordAsync(byte[] password, CancellationToken cancellationToken = default)
    {
        // The check runs before any session starts, so a bad password throws without prompting a
        // scan.
        if (password == null || password.Length != 4)
            throw new ArgumentException("Password must be 4 bytes.", nameof(password));

        return StartSessionAndWaitForCompletion(
            async (tag) =>
            {
                // Five bytes: the PWD_AUTH code followed by the 4-byte password.
                var pwdAuthCmd = NSData.FromArray([0x1B, .. password]);
                var (pwdAck, pwdError) = await tag.SendMiFareCommandAsync(pwdAuthCmd);
                if (pwdError != null)
                {
                    _session.InvalidateSession(pwdError.LocalizedDescription);
                    return false;
                }

                // Authentication counts as successful only if at least 2 acknowledgement bytes
                // come back.
                if (pwdAck == null || pwdAck.Length < 2)
                {
                    _session?.InvalidateSession("Authentication failed.");
                    return false;
                }

                var readCmd = NSData.FromArray([0x30, 0xE3]);
                var (configPage, readError) = await tag.SendMiFareCommandAsync(readCmd);
                if (readError != null)
                    return false;

                // The write payload is four bytes: the first three read from page 0xE3, then AUTH0
                // set to 0xFF.
                var writePwCmd = NSData.FromArray([
                    0xA2, 0xE3,
                    configPage[0],
                    configPage[1],
                    configPage[2],
                    0xFF
                ]);
                var (_, writeError) = await tag.SendMiFareCommandAsync(writePwCmd);
                if (writeError != null)
                    return false;

                return true;
            },
            alertMessage: string.Empty,
            cancellationToken);
    }


    /// <remarks>
    /// Method description:
    /// 1. Write the 4-byte PWD to the 0xE5 address.
    /// 2. Write a PACK filled with 0x00 to the 0xE6 address.
    /// 3. Read the 0xE4 page and write it back with PROT and AUTHLIM of its first byte cleared.
    /// 4. Read the 0xE3 page and write it back with AUTH0 set to 0xE5, making the PWD effective.
    /// </remarks>
    public Task<bool> SetPasswordAsync(byte[] password, CancellationToken cancellationToken = default)
    {
        if (password == null || password.Length != 4)
            throw new ArgumentException("Password must be 4 bytes.", nameof(password));

        return StartSessionAndWaitForCompletion(
            async (tag) =>
            {
                // Write PWD to address 0xE5 
                var writePwCmd = NSData.FromArray([0xA2, 0xE5, .. password]);
                var (_, writePwError) = await tag.SendMiFareCommandAsync(writePwCmd);
                if (writePwError != null)
                    return false;

                // Write PACK to address 0xE6
                var pack = new byte[4] { 0, 0, 0, 0 };
                var writeCmd = NSData.FromArray([0xA2, 0xE6, .. pack]);
                var (_, writePackError) = await tag.SendMiFareCommandAsync(writeCmd);
                if (writePackError != null)
                    return false;

                // Read the configuration page 0xE4
                var readCmd = NSData.FromArray([0x30, 0xE4]);
                var (configPage, _) = await tag.SendMiFareCommandAsync(readCmd);

                byte modifyConfig = configPage[0];
                // Clear PROT (bit 7) and AUTHLIM (bits 0-2), keeping the others.
                modifyConfig &= 0b01111000;

                var writeConfigCmd = NSData.FromArray([0xA2, 0xE4, modifyConfig, configPage[1], configPage[2], configPage[3]]);
                var (_, writeConfigError) = await tag.SendMiFareCommandAsync(writeConfigCmd);
                if (writeConfigError != null)
                    return false;

                // Read the configuration page 0xE3
                var pwdAuthCmd = NSData.FromArray([0x30, 0xE3]);
                var (configPage2, pwdError) = await tag.SendMiFareCommandAsync(pwdAuthCmd);

                // Keeps the first three bytes of page 0xE3 and replaces only the fourth, AUTH0.
                var writePAckCmd = NSData.FromArray([0xA2, 0xE3, configPage2[0], configPage2[1], configPage2[2], 0xE5]);
                var (_, writeAuthError) = await tag.SendMiFareCommandAsync(writePAckCmd);
                if (writeAuthError != null)
                    return false;

                return true;
            },
            alertMessage: string.Empty,
            cancellationToken);
    }

    #endregion


    public Task SendUrlAsync(string url, string alertMessage = "", CancellationToken cancellationToken = default)
    {
        // The message is built before the session, so a bad URL fails before any scan begins.
        var ndefMessage = CreateUrlNdefMessage(url);

        return EnsureSucceededAsync(StartSessionAndWaitForCompletion(
            async (tag) =>
            {
                var error = await tag.WriteNdefMessageAsync(ndefMessage);
                if (error != null)
                {
                    // DidDetectTags catches this and completes with false, which the returned
                    // Task reports as a failure.
                    throw new NSErrorException(error);
                }

                return true;
            },
            alertMessage,
            cancellationToken));
    }


    #region Private Methods

    private static async Task EnsureSucceededAsync(Task<bool> operation)
    {
        if (!await operation)
            throw new InvalidOperationException("Writing the URL to the tag failed.");
    }

    private NFCNdefMessage CreateUrlNdefMessage(string url)
    {
        // URL Identifier Code - https://nfcpy.readthedocs.io/en/latest/topics/ndef.html#resolving-uri-records
        byte identifierCode = 0x00; // No prefix
        var remainingUrl = url;

        if (url.StartsWith("http://www."))
        {
            identifierCode = 0x01;
            remainingUrl = url.Substring("http://www.".Length);
        }
        else if (url.StartsWith("https://www."))
        {
            identifierCode = 0x02;
            remainingUrl = url.Substring("https://www.".Length);
        }
        else if (url.StartsWith("http://"))
        {
            identifierCode = 0x03;
            remainingUrl = url.Substring("http://".Length);
        }
        else if (url.StartsWith("https://"))
        {
            identifierCode = 0x04;
            remainingUrl = url.Substring("https://".Length);
        }
        else if (url.StartsWith("tel:"))
        {
            identifierCode = 0x05;
            remainingUrl = url.Substring("tel:".Length);
        }
        else if (url.StartsWith("mailto:"))
        {
            identifierCode = 0x06;
            remainingUrl = url.Substring("mailto:".Length);
        }

        // Convert rest of URL to bytes
        byte[] remainingUrlBytes = Encoding.UTF8.GetBytes(remainingUrl);

        // Prefix the URL with the identifier code byte
        byte[] payload = new byte[1 + remainingUrlBytes.Length];
        // The payload is one code byte followed by the UTF-8 remainder. For example, the remainder
        // "ab" gives 3 bytes.
        payload[0] = identifierCode;
        Array.Copy(remainingUrlBytes, 0, payload, 1, remainingUrlBytes.Length);

        // https://developer.apple.com/documentation/corenfc/nfcndefpayload/init(format:type:identifier:payload:)
        var payloadNSData = NSData.FromArray(payload);
        var typeNSData = NSData.FromArray(Encoding.UTF8.GetBytes("U")); // U - URL, T - Text
        var identifierNSData = NSData.FromArray(Array.Empty<byte>());  // An empty identifier
        var ndefPayload = new NFCNdefPayload(NFCTypeNameFormat.NfcWellKnown, typeNSData, identifierNSData, payloadNSData);

        var ndefMessage = new NFCNdefMessage([ndefPayload]);

        return ndefMessage;
    }


    #endregion


    // Close the connection to the tag. Operations will not be accessible after the invalidation.
    public void DisposeConnectedTag(bool isSuccess, string resultMessage)
    {
        // Close the connection to the tag
        if (_session != null)
        {
            // On success the custom alert is shown and the session ends without an error message.
            // On failure the message is shown as the error.
            if (isSuccess)
            {
                _session.AlertMessage = resultMessage ?? "Success";
                _session.InvalidateSession();
            }
            else
            {
                _session.InvalidateSession(resultMessage ?? "Failed");
            }

            _miFareTag?.Dispose();
            _session?.Dispose();

            // Clearing both fields makes the next operation start a new session.
            _session = null;
            _miFareTag = null;
        }
    }
}
