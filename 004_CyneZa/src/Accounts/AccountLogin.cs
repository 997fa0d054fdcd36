using System;

namespace CyneZa.Accounts;

/// <summary>
/// How an account's server login names its owner: a bare email, or a prefixed form recovered alongside it.
/// </summary>
public static class AccountLogin
{
    /// <summary>
    /// Both slash directions split, so a prefix written with either separator is recognised.
    /// </summary>
    private static readonly char[] PrefixSeparators = ['\\', '/'];

    /// <summary>
    /// The login with any recovered prefix removed.
    /// </summary>
    /// <remarks>
    /// A prefix is everything up to the first backslash or slash: a domain or source qualifier ahead of the name.
    /// </remarks>
    public static string WithoutPrefix(string? login)
    {
        if (string.IsNullOrEmpty(login))
            return string.Empty;

        var separator = login.IndexOfAny(PrefixSeparators);
        if (separator < 0)
            return login;

        // Only the first separator splits: 'A/B\c' keeps 'B\c'. A trailing separator leaves an
        // empty name.
        return login[(separator + 1)..];
    }

    /// <summary>
    /// The domain or source qualifier this login was recovered with, or <see langword="null"/> for a bare email.
    /// </summary>
    public static string? Prefix(string? login)
    {
        if (string.IsNullOrEmpty(login))
            return null;

        var separator = login.IndexOfAny(PrefixSeparators);
        if (separator < 0)
            return null;

        // A leading separator yields an empty prefix, not null, as in '\name'.
        return login[..separator];
    }

    /// <summary>
    /// The user-name part of the login: the domain user on a domain machine, the email otherwise.
    /// </summary>
    /// <remarks>
    /// Domain accounts match on the part before the '@', so the same user recovered with another spelling is not
    /// taken for a second person. Local accounts keep the entire login: there the email is the account's identity.
    /// </remarks>
    public static string UserName(string? login, bool isDomain)
    {
        var name = WithoutPrefix(login);

        if (isDomain)
        {
            // Example: 'DOM\name@host' gives 'name' on a domain machine and 'name@host' otherwise.
            var at = name.IndexOf('@');
            if (at >= 0)
                name = name[..at];
        }

        return name;
    }

    /// <summary>
    /// Whether two logins name the same workstation user.
    /// </summary>
    /// <remarks>
    /// An empty name never matches, including two empty ones: an orphan with nothing recovered names no one, and
    /// equating it with every other such orphan would merge records that say nothing about whose they are.
    /// </remarks>
    public static bool IsSameUser(string? login, string? otherLogin, bool isDomain)
    {
        var name = UserName(login, isDomain);

        // Names are compared case-insensitively. A login that is only a prefix, or only '@host' on
        // a domain machine, gives an empty name and so never matches.
        return name.Length > 0 &&
               string.Equals(name, UserName(otherLogin, isDomain), StringComparison.OrdinalIgnoreCase);
    }
}
