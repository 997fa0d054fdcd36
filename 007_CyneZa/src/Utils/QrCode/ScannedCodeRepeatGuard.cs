using System;

namespace CyneZa.Utils.QrCode
{
    /// <summary>
    /// Suppresses the continuous redelivery of a code that is still in front of the lens.
    ///
    /// A value passed to <see cref="Hold"/> is refused while it keeps arriving; once it has
    /// been away for <see cref="AbsenceToAccept"/> it is accepted again like any other.
    /// Thread-safe.
    /// </summary>
    internal sealed class ScannedCodeRepeatGuard
    {
        private readonly object _sync = new object();

        // Silence after which a held code is taken to be out of view.
        private static readonly TimeSpan AbsenceToAccept = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Only one value is held at a time; a new Hold replaces the previous one.
        /// </summary>
        private string? _heldValue;
        private DateTime _lastSeenUtc;

        public void Hold(string value)
        {
            lock (_sync)
            {
                _heldValue = value;
                _lastSeenUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Extends the absence clock to now. No-op when nothing is held.
        /// </summary>
        public void Rearm()
        {
            lock (_sync)
            {
                if (_heldValue is not null)
                {
                    _lastSeenUtc = DateTime.UtcNow;
                }
            }
        }

        public bool ShouldAccept(string value)
        {
            lock (_sync)
            {
                // Comparison is ordinal and case-sensitive. A different value is accepted without
                // releasing the held one.
                if (_heldValue is null || value != _heldValue)
                {
                    return true;
                }

                var now = DateTime.UtcNow;
                // Exactly 1 s of silence already counts as absence, and accepting releases the
                // hold.
                if (now - _lastSeenUtc >= AbsenceToAccept)
                {
                    _heldValue = null;
                    return true;
                }

                // Each refused sighting restarts the clock, so a code left in view with sightings
                // under 1 s apart stays refused indefinitely.
                _lastSeenUtc = now;
                return false;
            }
        }
    }
}
