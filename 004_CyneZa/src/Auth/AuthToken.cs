namespace CyneZa.Auth;

/// <summary>
/// A JWT and the instant it stops being valid.
/// </summary>
/// <remarks>
/// Kept whole rather than as just the string, because every deadline built on a token -- the refresh margin, a
/// request's own expiry -- needs <see cref="ValidTo"/> and would otherwise decode the JWT again to get it.
/// </remarks>
public sealed record AuthToken(string RawData, DateTimeOffset ValidTo);
