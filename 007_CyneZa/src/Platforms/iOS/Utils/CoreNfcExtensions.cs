/*
 * Wraps three callback-based CoreNFC calls (a MiFare command, an NDEF write and a session connect)
 * as awaitable tasks. Each method completes its TaskCompletionSource from the native callback,
 * turning a non-null NSError into a faulted task holding an NSErrorException.
 */
using System.Threading.Tasks;
using CoreNFC;
using Foundation;

namespace CyneZa.Platforms.iOS.Utils;

internal static class CoreNfcExtensions
{
    public static Task<(NSData ResponseData, NSError Error)> SendMiFareCommandAsync(this INFCMiFareTag tag, NSData command)
    {
        var tcs = new TaskCompletionSource<(NSData ResponseData, NSError Error)>();

        tag.SendMiFareCommand(command, (responseData, error) =>
        {
            if (error != null)
            {
                tcs.SetException(new NSErrorException(error));
            }
            else
            {
                // The Error element is null whenever the task succeeds, because errors never
                // complete it normally; callers must catch the exception instead.
                tcs.SetResult((responseData, null!));
            }
        });

        return tcs.Task;
    }

    public static Task<NSError> WriteNdefMessageAsync(this INFCMiFareTag tag, NFCNdefMessage ndefMessage)
    {
        var tcs = new TaskCompletionSource<NSError>();

        tag.WriteNdef(ndefMessage, (error) =>
        {
            if (error != null)
            {
                tcs.SetException(new NSErrorException(error));
            }
            else
            {
                // A successful write also yields null, so the returned NSError carries no
                // information and failure shows up only as an exception.
                tcs.SetResult(null!);
            }
        });

        return tcs.Task;
    }

    public static Task ConnectAsync(this NFCTagReaderSession session, INFCMiFareTag tag)
    {
        var tcs = new TaskCompletionSource();

        session.ConnectTo(tag, (error) =>
        {
            if (error != null)
            {
                tcs.SetException(new NSErrorException(error));
            }
            else
            {
                tcs.SetResult();
            }
        });

        return tcs.Task;
    }
}
