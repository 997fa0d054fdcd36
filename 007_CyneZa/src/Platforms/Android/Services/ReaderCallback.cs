using Android.Nfc;
using System.Threading.Tasks;

namespace CyneZa.Platforms.Android.Services
{
	public class ReaderCallback : Java.Lang.Object, NfcAdapter.IReaderCallback
	{
		public TaskCompletionSource<Tag> NFCTag { get; set; }

		/// <summary>
		/// On Tag discovered
		/// </summary>
		/// <param name="tag">nfc tag</param>
		public void OnTagDiscovered(Tag tag)
		{
			// TrySetResult succeeds only once per completion source, so a second tag, or one
			// arriving with nothing waiting, falls through to the shared DetectedTag below.
			var tagSetup = NFCTag?.TrySetResult(tag);

			if (NFCTag == null || tagSetup == false)
				// Tag was discovered when unexpected, this is not connection
				NfcService.DetectedTag = tag;
		}
	}
}
