using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneZa.Accounts;

/// <summary>
/// Which pending account a workstation sync should write a recovered record onto.
/// </summary>
public static class SyncAccountMatcher
{
    /// <summary>
    /// The pending accounts a workstation sync should write to, and how they were selected.
    /// </summary>
    /// <remarks>
    /// A match by server account id wins. Without one, every account of the same identity matches.
    /// </remarks>
    public static (List<T> Matches, SyncAccountMatch MatchedBy) Find<T>(
        IEnumerable<T> accounts,
        string? serverAccountId,
        Func<T, string?> accountServerAccountId,
        Func<T, bool> isSameIdentity)
    {
        // Materialized once, because the set may be scanned twice: by server id, then by identity.
        var list = accounts.ToList();

        // A null or empty server id goes straight to identity matching.
        if (!string.IsNullOrEmpty(serverAccountId))
        {
            var matches = list
                .Where(a => string.Equals(accountServerAccountId(a), serverAccountId, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // An id match returns every account carrying that id, compared case-insensitively, and
            // identity is not consulted then. When no account carries the id, matching falls back
            // to identity.
            if (matches.Count > 0)
                return (matches, SyncAccountMatch.ServerAccountId);
        }

        var identityMatches = list.Where(isSameIdentity).ToList();

        // None still comes with an empty list, never null.
        return identityMatches.Count > 0
            ? (identityMatches, SyncAccountMatch.Identity)
            : (identityMatches, SyncAccountMatch.None);
    }
}

/// <summary>How a workstation sync selected an account to write to.</summary>
public enum SyncAccountMatch
{
    /// <summary>No account in the set matched the recovered record.</summary>
    None,

    /// <summary>By server account id.</summary>
    ServerAccountId,

    /// <summary>By identity, for a record no account matched by server account id.</summary>
    Identity,
}
