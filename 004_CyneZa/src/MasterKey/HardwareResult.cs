namespace CyneZa.MasterKey;

/// <summary>
/// The outcome of one use of a master key's protection: either the value, or the reason
/// it could not be produced.
/// </summary>
public readonly record struct HardwareResult<T>
{
    public HardwareOutcome Outcome { get; }
    /// <summary>
    /// Meaningful only when IsSuccess; a failure holds default.
    /// </summary>
    public T? Value { get; }
    public bool IsSuccess => Outcome == HardwareOutcome.Success;

    private HardwareResult(HardwareOutcome outcome, T? value)
    {
        Outcome = outcome;
        Value = value;
    }

    /// <summary>
    /// Note that default(HardwareResult&lt;T&gt;) also reports Success, with a default Value.
    /// </summary>
    public static HardwareResult<T> Ok(T value) => new(HardwareOutcome.Success, value);

    /// <summary>
    /// Success is refused here, so a result made by Fail always carries a reason.
    /// </summary>
    public static HardwareResult<T> Fail(HardwareOutcome outcome)
        => outcome != HardwareOutcome.Success
            ? new(outcome, default)
            : throw new ArgumentException("A failure needs an outcome other than Success", nameof(outcome));
}
