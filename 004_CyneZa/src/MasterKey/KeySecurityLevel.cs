namespace CyneZa.MasterKey;

/// <summary>Where a key is kept.</summary>
public enum KeySecurityLevel
{
    /// <summary>
    /// Listed first, so the default value of this enum is Software.
    /// </summary>
    Software,
    TrustedEnvironment,
    StrongBox,
    SecureEnclave,
}
