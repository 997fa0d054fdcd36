namespace CyneZa.Background;

/// <summary>
/// Whether a still workstation link permits the authenticator to keep the phone awake.
/// </summary>
/// <remarks>
/// A link is held through locks and standby, so a link being held at all is no licence to prevent sleep: the phone
/// is kept awake only while the preference allows it and a held workstation is unlocked.
/// </remarks>
public static class KeepAwakePolicy
{
    /// <summary>
    /// Whether a workstation is unlocked: its logon state is known and it cannot take a logon.
    /// </summary>
    public static bool IsUnlocked(bool isCanLogonKnown, bool canLogon) => isCanLogonKnown && !canLogon;

    /// <summary>
    /// Decides from the live facts.
    /// </summary>
    /// <param name="heldLinks">The number of workstation links being held.</param>
    /// <param name="unlockedLinks">A subset of <paramref name="heldLinks"/>.</param>
    /// <param name="isPreferenceOn">Whether the user's keep-awake preference is on.</param>
    public static KeepAwakeDecision Decide(int heldLinks, int unlockedLinks, bool isPreferenceOn)
    {
        // The order fixes which reason is reported when several apply: no link outranks preference
        // off, which outranks a locked workstation. Example: 0 held with the preference off gives
        // NoLinkHeld.
        if (heldLinks == 0)
            return KeepAwakeDecision.NoLinkHeld;

        if (!isPreferenceOn)
            return KeepAwakeDecision.PreferenceOff;

        // Any positive count holds the wakelock. Example: 2 held, 0 unlocked and the preference on
        // gives WorkstationLocked.
        if (unlockedLinks == 0)
            return KeepAwakeDecision.WorkstationLocked;

        return KeepAwakeDecision.Hold;
    }
}

/// <summary>Why a wakelock is, or is not, held.</summary>
public enum KeepAwakeDecision
{
    /// <summary>At least one workstation link is held and its workstation is unlocked.</summary>
    Hold,

    /// <summary>No workstation link is being held.</summary>
    NoLinkHeld,

    /// <summary>A link is being held but the preference is off.</summary>
    PreferenceOff,

    /// <summary>A link is being held but no held workstation is unlocked.</summary>
    WorkstationLocked,
}
