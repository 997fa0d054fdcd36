using System.Diagnostics;
using System.Security.Cryptography;

namespace CyneZa.MasterKey;

/// <summary>
/// Sizes the chain a PIN key is stretched with, so that deriving it costs about
/// <see cref="Target"/> on this hardware, within a floor and <see cref="MaxSteps"/>.
/// </summary>
public static class ChainCalibration
{
    /// <summary>What a key should cost to open.</summary>
    public static readonly TimeSpan Target = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Enough that an unusually fast step cannot size a chain far beyond the budget.
    /// </summary>
    public const int MaxSteps = 2000;

    /// <summary>How many chain steps the timing is taken over.</summary>
    private const int TimedSteps = 16;

    /// <summary>The fewest steps a chain may have: fewer for a key held in StrongBox.</summary>
    public static int Floor(KeySecurityLevel level)
        => level == KeySecurityLevel.StrongBox ? 10 : 64;

    /// <summary>
    /// The largest chain that fits the budget, between the floor and the ceiling. A step that
    /// cost nothing while being timed gives no meaningful per-step time, and the ceiling is
    /// used instead.
    /// </summary>
    public static int ChooseSteps(TimeSpan perStep, KeySecurityLevel level)
        => (int)Math.Clamp(perStep > TimeSpan.Zero
                ? Math.Ceiling(Target.TotalMilliseconds / perStep.TotalMilliseconds) : MaxSteps, Floor(level), MaxSteps);

    /// <summary>
    /// The chain that fits the budget at the per-step time the hardware shows for
    /// <paramref name="key"/>, or the hardware's failure.
    /// </summary>
    public static HardwareResult<int> Calibrate(IMasterKeyHardware hardware, PinKey key)
    {
        // This first step is not timed, so any one-off setup cost stays out of the measurement.
        var first = hardware.PinStep(key.Alias, RandomNumberGenerator.GetBytes(32));
        if (!first.IsSuccess)
            return HardwareResult<int>.Fail(first.Outcome);

        var step = first.Value;
        var started = Stopwatch.GetTimestamp();
        for (var i = 0; i < TimedSteps; i++)
        {
            // Each step takes the previous output, so the timed steps form a chain just as the
            // derivation does.
            var next = hardware.PinStep(key.Alias, step);
            if (!next.IsSuccess)
                return HardwareResult<int>.Fail(next.Outcome);
            step = next.Value;
        }
        var elapsed = Stopwatch.GetElapsedTime(started);
        // Example: 16 steps in 64 ms give 4 ms per step and 250 steps. At 20 ms per step the floor
        // applies, 64 or 10 for StrongBox. At 0.2 ms the ceiling caps 5000 at 2000.
        return HardwareResult<int>.Ok(ChooseSteps(elapsed / TimedSteps, key.Level));
    }
}
