/*
 * Runs an API call with a token from IAuthTokenProvider and retries once after an HTTP 401,
 * revoking the token that was used and fetching another. The non-generic overload wraps the call
 * so that it returns null, then reuses the same loop.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyneZa.Communication.Authorization
{
    public static class AuthTokenProviderExtensions
    {
        /// <summary>
        /// Execute API request which requires authorization.
        /// </summary>
        public static async Task<T> ExecuteAuthorizedRequestAsync<T>(
            this IAuthTokenProvider authTokenProvider,
            Func<string, Task<T>> apiRequest,
            ILogger? logger = null)
        {
            var attempt = 1;
            while (attempt <= 2)
            {
                // Declared per attempt, so a failure inside GetToken leaves it null, and Revoke
                // then falls back to the provider's last token.
                var token = default(string?);
                try
                {
                    token = await authTokenProvider.GetToken();
                    return await apiRequest.Invoke(token);
                }
                catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized && attempt < 2)
                {
                    logger?.LogWarning(
                        ex,
                        "Unauthorized API response (attempt {Attempt}/{MaxAttempts}); revoking token and retrying",
                        attempt,
                        2);
                    authTokenProvider.Revoke(token);
                }

                attempt++;
            }

            // The loop returns or throws on its second pass, so execution reaches this line only
            // if that loop logic changes.
            throw new InvalidOperationException("ExecuteAuthorizedRequestAsync exhausted all retry attempts.");
        }

        /// <summary>
        /// Execute API request which requires authorization.
        /// </summary>
        public static Task ExecuteAuthorizedRequestAsync(
            this IAuthTokenProvider authTokenProvider,
            Func<string, Task> apiRequest,
            ILogger? logger = null)
        {
            return authTokenProvider.ExecuteAuthorizedRequestAsync(async jwt =>
            {
                await apiRequest.Invoke(jwt);
                return (object?)null;
            }, logger);
        }
    }
}
