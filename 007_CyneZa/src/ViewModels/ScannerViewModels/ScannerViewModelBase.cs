using BarcodeScanning;
using CyneZa.Utils;
using CyneZa.Utils.QrCode;
using System.Threading.Tasks;

namespace CyneZa.ViewModels.ScannerViewModels
{
    /// <summary>
    /// Shared pause and resume state for the camera scanner pages, plus the guard against the same
    /// code being scanned repeatedly.
    /// </summary>
    public abstract class ScannerViewModelBase : ViewModelBase
    {
        // Section: barcode scanner UI state.
        private bool _isAnalyzing;
        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set => SetProperty(ref _isAnalyzing, value);
        }
        // End Section: barcode scanner UI state.

        /// <summary>
        /// Bound by BaseScannerPage to the camera's detection results; each scanner sets its own
        /// handler in its constructor.
        /// </summary>
        public Command<IReadOnlySet<BarcodeResult>> ScanResultCommand { get; protected init; }

        /// <summary>
        /// Re-arms scanning: clears the "same code scanned again" guard and lets
        /// the barcode analyzer run again.
        /// </summary>
        protected void ResumeScanning()
        {
            // The guard is cleared before analysis restarts, so the first result after resuming is
            // not dropped as a repeat.
            RepeatGuard.Rearm();
            IsAnalyzing = true;
        }

        /// <summary>
        /// Resumes scanning on the main thread, but only if this scanner page is
        /// still the page on screen.
        /// </summary>
        /// <remarks>
        /// Used from a background task that may return after the page is gone; if
        /// the page has disappeared, do nothing and let it stay closed.
        /// </remarks>
        protected Task ResumeIfStillShowing()
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The check and the resume both run on the main thread. A page closed in the
                // meantime therefore stays paused.
                if (QrScannerPageHelper.IsShowing(this))
                    ResumeScanning();
            });
        }

        // Section: repeat scan guard.
        private protected ScannedCodeRepeatGuard RepeatGuard { get; } = new ScannedCodeRepeatGuard();
        // End Section: repeat scan guard.
    }
}
