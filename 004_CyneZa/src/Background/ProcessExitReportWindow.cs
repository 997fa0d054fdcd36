namespace CyneZa.Background;

/// <summary>
/// Chooses which recorded workstation exits to report this start, and advances the mark that records how far the
/// reporting has got.
/// </summary>
/// <remarks>
/// Reporting every recorded exit at every start would re-send the ones already reported; the watermark keeps each
/// exit to a single report.
/// </remarks>
public static class ProcessExitReportWindow
{
    /// <summary>
    /// The newest this many above the watermark are reported, newest first, so an unusually long outage reports its
    /// most recent state rather than its oldest.
    /// </summary>
    public const int MaxReportedPerStart = 10;

    /// <summary>
    /// Selects the exits to report and the watermark to advance to.
    /// </summary>
    /// <param name="exits">The recorded exits.</param>
    /// <param name="watermark">The timestamp of the last exit already reported, or null when none has been.</param>
    /// <returns>
    /// The exits to report, newest first, and the timestamp of the newest of them. The previous watermark comes
    /// back unchanged when there is nothing new. An exit recorded at the very timestamp the watermark stands at
    /// counts as already reported.
    /// </returns>
    public static (IReadOnlyList<T> ToReport, long? Watermark) Select<T>(
        IEnumerable<T> exits, Func<T, long> timestampOf, long? watermark, int maxReported = MaxReportedPerStart)
    {
        var above = exits
            .Where(e => !watermark.HasValue || timestampOf(e) > watermark.Value)
            .OrderByDescending(timestampOf)
            .ToList();

        // With nothing new, a null watermark stays null.
        if (above.Count == 0)
            return ([], watermark);

        // The watermark jumps to the newest exit even when the cap drops older ones, so those are
        // never reported. Example: watermark 100, exits 101 to 115, cap 10: this reports 115 down
        // to 106 and returns 115, and 101 to 105 are skipped for good.
        return (above.Take(maxReported).ToList(), timestampOf(above[0]));
    }
}
