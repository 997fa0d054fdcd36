using System.Net;
using Microsoft.Extensions.Logging;

namespace CyneZa.Communication.Authorization;

public static class AuthTokenProviderExtensions
{
    /// <summary>
    /// Wraps an API call that requires JWT authorization. If the server rejects the
    /// current token with 401 Unauthorized, the token is revoked and the request is
    /// retried once with a fresh token. If the retry still fails with 401, the
    /// original <see cref="HttpRequestException"/> is re-thrown so callers can present
    /// an actionable message instead of silently looping forever.
    /// </summary>
    public static async Task<T> ExecuteAuthorizedRequestAsync<T>(
        this IAuthTokenProvider authTokenProvider,
        Func<string, Task<T>> apiRequest,
        ILogger? logger = null)
    {
        const int maxAttempts = 2;

        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                string jwt = await authTokenProvider.GetToken();
                return await apiRequest(jwt);
            }
            catch (HttpRequestException ex) when (
                ex.StatusCode == HttpStatusCode.Unauthorized && attempt < maxAttempts)
            {
                logger?.LogWarning(ex,
                    "Unauthorized API response (attempt {Attempt}/{MaxAttempts}); revoking token and retrying",
                    attempt, maxAttempts);
                authTokenProvider.Revoke();
            }
        }

        // Unreachable: on the final attempt, any failure propagates via the catch-less
        // path (exceptions other than 401, or a second 401) and the loop only exits
        // when apiRequest returns successfully. Included for control-flow completeness.
        throw new InvalidOperationException("ExecuteAuthorizedRequestAsync exhausted all retry attempts.");
    }

    /// <summary>
    /// Wraps an API call that requires JWT authorization. If the server rejects the
    /// current token with 401 Unauthorized, the token is revoked and the request is
    /// retried once with a fresh token. If the retry still fails with 401, the original
    /// <see cref="HttpRequestException"/> is re-thrown so callers can present an
    /// actionable message instead of silently looping forever.
    /// </summary>
    public static Task ExecuteAuthorizedRequestAsync(
        this IAuthTokenProvider authTokenProvider,
        Func<string, Task> apiRequest,
        ILogger? logger = null)
    {
        return authTokenProvider.ExecuteAuthorizedRequestAsync<object?>(async jwt =>
        {
            await apiRequest(jwt);
            return null;
        }, logger);
    }
}
