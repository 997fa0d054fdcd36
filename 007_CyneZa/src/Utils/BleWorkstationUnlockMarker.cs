using System;
using System.Collections.Generic;

namespace CyneZa.Utils;

/// <summary>
/// Process-local in-memory store of BLE workstation discoverable credentials whose resident key has been
/// deleted from the card (workstation unlock flow). The credential is intentionally NOT removed from the
/// workstation resident-key registry, so its login transports stay applicable for the same workstation.
/// Cleared only by an explicit key verification; lost on process death.
/// </summary>
public static class BleWorkstationUnlockMarker
{
    /// <summary>
    /// All access goes through this lock because credentials may be marked and checked from
    /// different threads.
    /// </summary>
    private static readonly object Sync = new();
    /// <summary>
    /// Workstation and credential ids are compared ordinally, so case differences count as distinct
    /// ids.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> CredentialIdsByWorkstationId =
        new(StringComparer.Ordinal);

    /// <summary>
    /// A null or empty id is ignored. Marking the same pair twice has no extra effect.
    /// </summary>
    public static void Set(string credentialId, string workstationId)
    {
        if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            return;

        lock (Sync)
        {
            if (!CredentialIdsByWorkstationId.TryGetValue(workstationId, out var set))
            {
                set = new HashSet<string>(StringComparer.Ordinal);
                CredentialIdsByWorkstationId[workstationId] = set;
            }
            set.Add(credentialId);
        }
    }

    public static void Clear(string credentialId, string workstationId)
    {
        if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            return;

        lock (Sync)
        {
            if (!CredentialIdsByWorkstationId.TryGetValue(workstationId, out var set))
                return;

            set.Remove(credentialId);
            // Empty sets are dropped, so a workstation key exists only while it has at least one
            // marked credential.
            if (set.Count == 0)
                CredentialIdsByWorkstationId.Remove(workstationId);
        }
    }

    /// <summary>
    /// Removes every mark for the workstation at once. Unknown ids do nothing.
    /// </summary>
    public static void ClearAllForWorkstation(string workstationId)
    {
        if (string.IsNullOrEmpty(workstationId))
            return;

        lock (Sync)
        {
            CredentialIdsByWorkstationId.Remove(workstationId);
        }
    }

    /// <summary>
    /// Returns false for a null or empty id rather than throwing.
    /// </summary>
    public static bool IsSet(string credentialId, string workstationId)
    {
        if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            return false;

        lock (Sync)
        {
            return CredentialIdsByWorkstationId.TryGetValue(workstationId, out var set) &&
                   set.Contains(credentialId);
        }
    }
}
