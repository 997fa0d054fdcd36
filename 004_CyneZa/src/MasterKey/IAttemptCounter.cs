namespace CyneZa.MasterKey;

/// <summary>A persisted count of attempts.</summary>
public interface IAttemptCounter
{
    int Read();

    void Write(int count);

    /// <summary>
    /// Kept apart from Write, so clearing need not be expressed as a written zero.
    /// </summary>
    void Reset();
}
