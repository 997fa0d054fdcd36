namespace CyneZa.MasterKey;

/// <summary>
/// The names master keys are filed under, each starting with the prefix of its kind.
/// </summary>
public static class MasterKeyAliases
{
    public const string PinKeyPrefix = "HMKP_";

    public const string BiometricPrefix = "HMKB_";

    public const string RegistrationHoldPrefix = "HMKH_";

    /// <summary>A new, unique name carrying <paramref name="prefix"/>.</summary>
    public static string New(string prefix) => prefix + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Whether a stored name is one of the master key's own, rather than a credential's.
    /// </summary>
    public static bool IsMasterKeyAlias(string alias) => alias.StartsWith(PinKeyPrefix, StringComparison.Ordinal) || alias.StartsWith(BiometricPrefix, StringComparison.Ordinal) || alias.StartsWith(RegistrationHoldPrefix, StringComparison.Ordinal);
}
