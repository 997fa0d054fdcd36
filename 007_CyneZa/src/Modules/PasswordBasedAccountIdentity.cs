using CyneZa.Models.Workstations;

namespace CyneZa.Accounts;

/// <summary>
/// Whether two password-based accounts are one account: the same type, the same domain for domain
/// accounts, and the same user (<see cref="AccountLogin.IsSameUser"/>).
/// </summary>
public static class PasswordBasedAccountIdentity
{
    public static bool IsSame(AccountType type, string domain, string login,
                              AccountType otherType, string otherDomain, string otherLogin)
    {
        if (type != otherType)
            return false;

        // Only domain accounts carry a domain of their own; it is compared ignoring case.
        var isDomain = type == AccountType.Domain;
        if (isDomain && !string.Equals(domain ?? string.Empty, otherDomain ?? string.Empty, StringComparison.OrdinalIgnoreCase))
            return false;

        return AccountLogin.IsSameUser(login, otherLogin, isDomain);
    }
}
