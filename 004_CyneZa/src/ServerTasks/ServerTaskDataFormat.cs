namespace CyneZa.ServerTasks;

/// <summary>How a server task's data is encrypted.</summary>
public enum ServerTaskDataFormat
{
    /// <summary>
    /// Listed first, so the default value of this enum is Rsa.
    /// </summary>
    Rsa,
    Hybrid,
}
