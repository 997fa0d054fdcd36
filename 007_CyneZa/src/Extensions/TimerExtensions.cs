using System.Timers;

namespace CyneZa.Extensions
{
    static class TimerExtensions
    {
        /// <summary>
        /// Turning the timer off and on again restarts its countdown from the full Interval.
        /// </summary>
        public static void Reset(this System.Timers.Timer timer)
        {
            timer.Enabled = false;
            timer.Enabled = true;
        }
    }
}
