using System;

namespace CyneZa.Accounts;

/// <summary>
/// The recoverable-records decision behind an add.
/// </summary>
/// <remarks>
/// Split out of the add path so the matrix can be exercised without an account manager, the BLE client or HTTP.
/// </remarks>
public static class AccountAddConflict
{
    /// <summary>
    /// Whether an existing account with a potentially recoverable record is a reason to refuse the add.
    /// </summary>
    /// <remarks>
    /// An account refuses when the target workstation is unknown or when it is on the target workstation. Beyond
    /// that only a server-provided account refuses: one that is shared, or one no workstation is bound to.
    /// </remarks>
    public static bool Blocks(ExistingAccount existing, bool targetWorkstationKnown, Func<string, bool> boundToAnyWorkstation)
    {
        // A target that could not be identified cannot rule the record out.
        if (!targetWorkstationKnown || existing.OnTargetWorkstation)
            return true;

        // Not on this workstation: only a server-provided record can still refuse.
        if (existing.ServerProvided && (existing.Shared || !boundToAnyWorkstation(existing.Id)))
            return true;

        // Reached only with a known target the account is not on, and a record that is either not
        // server-provided or private and bound to some workstation. The binding lookup runs only
        // for server-provided, unshared records.
        return false;
    }

    /// <summary>An existing account with a potentially recoverable record.</summary>
    public readonly record struct ExistingAccount(
        string Id,
        bool OnTargetWorkstation,
        bool ServerProvided,
        bool Shared);
}
