/*
 * Records which credentials were loaded for a direct BLE unlock of each workstation, as a map from
 * workstation id to a set of credential ids. Set adds a mark, Clear removes one,
 * ClearAllForWorkstation drops every mark for a workstation, and IsSet tests a single pair. Every
 * method takes the same lock, so the map and its sets can be used from any thread.
 */
using System;
using System.Collections.Generic;

namespace CyneZa.Utils
{
    /// <summary>
    /// Marks provider credentials loaded for a direct BLE workstation unlock.
    /// </summary>
    public static class BleWorkstationUnlockMarker
    {
        private static readonly object Sync = new();
        /// <summary>
        /// Keys and set members are compared ordinally, so ids that differ only in case count as
        /// different.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> CredentialIdsByWorkstationId =
            new(StringComparer.Ordinal);

        public static void Set(string credentialId, string workstationId)
        {
            // A null or empty id on either side is ignored silently instead of creating an entry.
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
                return;

            lock (Sync)
            {
                // The set for a workstation is created on its first mark.
                if (!CredentialIdsByWorkstationId.TryGetValue(workstationId, out HashSet<string> credentialIds))
                {
                    credentialIds = new HashSet<string>(StringComparer.Ordinal);
                    CredentialIdsByWorkstationId[workstationId] = credentialIds;
                }

                // Marking the same pair twice leaves one entry, because HashSet.Add ignores
                // duplicates.
                credentialIds.Add(credentialId);
            }
        }

        public static void Clear(string credentialId, string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
                return;

            lock (Sync)
            {
                if (!CredentialIdsByWorkstationId.TryGetValue(workstationId, out HashSet<string> credentialIds))
                    return;

                credentialIds.Remove(credentialId);
                // Removing an emptied set keeps the map holding only workstations that still have
                // marks; IsSet returns false either way.
                if (credentialIds.Count == 0)
                    CredentialIdsByWorkstationId.Remove(workstationId);
            }
        }

        public static void ClearAllForWorkstation(string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId))
                return;

            lock (Sync)
            {
                CredentialIdsByWorkstationId.Remove(workstationId);
            }
        }

        public static bool IsSet(string credentialId, string workstationId)
        {
            // An empty id can never be marked, so the answer is false without taking the lock.
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
                return false;

            lock (Sync)
            {
                return CredentialIdsByWorkstationId.TryGetValue(workstationId, out HashSet<string> credentialIds)
                    && credentialIds.Contains(credentialId);
            }
        }
    }
}
