/*
 * Turns three callback-based CoreNFC calls on MiFare tags and reader sessions into awaitable
 * tasks. A non-null NSError in a callback faults the task with an NSErrorException, so awaiting
 * callers get an exception rather than an error value. The NSError slots in the result types are
 * therefore null whenever the task succeeds. ConnectAsync has to finish before the tag command and
 * NDEF write helpers are used on a tag.
 */
using CoreNFC;
using Foundation;

namespace CyneZa.Platforms.iOS.Utils
{
    internal static class CoreNfcExtensions
    {
        /// <summary>
        /// The awaited tuple carries the tag's response data, and its Error item is null.
        /// </summary>
        public static Task<(NSData ResponseData, NSError Error)> SendMiFareCommandAsync(this INFCMiFareTag tag, NSData command)
        {
            var tcs = new TaskCompletionSource<(NSData, NSError)>();

            tag.SendMiFareCommand(command, (responseData, error) =>
            {
                if (error != null)
                {
                    tcs.SetException(new NSErrorException(error));
                    return;
                }

                tcs.SetResult((responseData, null));
            });

            return tcs.Task;
        }

        /// <summary>
        /// A successful write yields null, and a failed one throws when awaited.
        /// </summary>
        public static Task<NSError> WriteNdefMessageAsync(this INFCMiFareTag tag, NFCNdefMessage ndefMessage)
        {
            var tcs = new TaskCompletionSource<NSError>();

            tag.WriteNdef(ndefMessage, error =>
            {
                if (error != null)
                {
                    tcs.SetException(new NSErrorException(error));
                    return;
                }

                tcs.SetResult(null);
            });

            return tcs.Task;
        }

        public static Task ConnectAsync(this NFCTagReaderSession session, INFCMiFareTag tag)
        {
            var tcs = new TaskCompletionSource();

            session.ConnectTo(tag, error =>
            {
                if (error != null)
                {
                    tcs.SetException(new NSErrorException(error));
                    return;
                }

                tcs.SetResult();
            });

            return tcs.Task;
        }
    }
}
