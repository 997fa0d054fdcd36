/*
 * Decides whether re-entering a running app must show the PIN page, using two stored values: a UTC
 * timestamp in SecureStorage written when the app goes to background, and a pending-authentication
 * flag in AppSettings. IsAuthenticationRequiredAsync compares the time since that timestamp with
 * the effective session lifetime from the user profile service, and raises the flag whenever it
 * answers "required". The flag then forces "required" on every check until
 * OnAuthenticationSuccessful removes it together with the timestamp. Read errors are logged and
 * treated as requiring authentication.
 */
using CyneZa.Modules.UserProfiles;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules.AppStartup;

public class AppSessionLifetimeTracker : IAppSessionLifetimeTracker
{
    private readonly IUserProfileService _userProfileService;
    private readonly ILogger<AppSessionLifetimeTracker> _logger;

    public AppSessionLifetimeTracker(IUserProfileService userProfileService,
                                    ILogger<AppSessionLifetimeTracker> logger)
    {
        _userProfileService = userProfileService;
        _logger = logger;
    }

    public async Task OnAppGoingToBackgroundAsync()
    {
        try
        {
            // The round-trip "o" format keeps the trailing Z, so the value can be parsed back as
            // an exact UTC instant.
            var timestampString = DateTime.UtcNow.ToString("o");
            await SecureStorage.SetAsync(Defines.APP_BACKGROUND_TIMESTAMP_KEY, timestampString);
            _logger.LogInformation($"App going to background, saved timestamp: {timestampString}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving background timestamp");
        }
    }

    /// <summary>
    /// Decides whether the next entry into an already running app must show the PIN page.
    /// No background timestamp means the elapsed time is unknown, so the answer is
    /// conservatively "required".
    /// </summary>
    public async Task<bool> IsAuthenticationRequiredAsync()
    {
        // An outstanding demand answers true before the timestamp is read, so the timestamp is
        // left untouched until authentication succeeds.
        if (IsAuthenticationPending())
        {
            _logger.LogInformation("Authentication demand is still outstanding, authentication required");
            return true;
        }

        try
        {
            var timestampString = await SecureStorage.GetAsync(Defines.APP_BACKGROUND_TIMESTAMP_KEY);
            if (string.IsNullOrEmpty(timestampString))
            {
                _logger.LogInformation("No background timestamp found, requiring authentication for security");
                DemandAuthentication("no background timestamp");
                return true;
            }

            // A value that cannot be parsed is removed through ClearSession so it is not read
            // again, and the raised flag still keeps authentication required.
            if (!DateTime.TryParse(timestampString, out var backgroundTimestamp))
            {
                _logger.LogWarning("Invalid background timestamp format, requiring authentication for security");
                DemandAuthentication("malformed background timestamp");
                ClearSession();
                return true;
            }

            // With default styles, TryParse turns a string ending in Z into local time, so it is
            // converted back to UTC before being subtracted from DateTime.UtcNow; without this the
            // elapsed time would be off by the local UTC offset.
            backgroundTimestamp = backgroundTimestamp.ToUniversalTime();

            var lifetimeSeconds = await _userProfileService.GetEffectiveSessionLifetimeAsync();
            var elapsed = DateTime.UtcNow - backgroundTimestamp;
            var elapsedSeconds = elapsed.TotalSeconds;

            _logger.LogInformation($"Background timestamp: {backgroundTimestamp:o}, Elapsed: {elapsedSeconds:F0}s, Lifetime: {lifetimeSeconds}s");

            // The comparison is strict: with a lifetime of 300 seconds, 300 elapsed seconds still
            // counts as valid and 301 requires the PIN.
            if (elapsedSeconds > lifetimeSeconds)
            {
                _logger.LogInformation("Session lifetime exceeded, authentication required");
                DemandAuthentication("session lifetime exceeded");
                ClearSession();
                return true;
            }
            else
            {
                _logger.LogInformation("Session still valid, authentication not required");
                // The timestamp is consumed in both outcomes, so a second check without a new trip
                // to background finds no timestamp and demands authentication.
                ClearSession();
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking authentication requirement, requiring authentication for security");
            // The timestamp stays in place here, but the raised flag makes the next check answer
            // true before reading it.
            DemandAuthentication("failed to read session state");
            return true;
        }
    }

    /// <summary>
    /// Removes the flag first, then the timestamp; each helper catches its own errors, so a failure
    /// in one does not stop the other.
    /// </summary>
    public void OnAuthenticationSuccessful()
    {
        try
        {
            _logger.LogInformation("Authentication successful, clearing session data");
            ClearAuthenticationPending("authentication successful");
            ClearSession();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing session after authentication");
        }
    }

    public void ClearSession()
    {
        try
        {
            SecureStorage.Remove(Defines.APP_BACKGROUND_TIMESTAMP_KEY);
            _logger.LogInformation("Cleared background timestamp");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing session data");
        }
    }

    /// <summary>
    /// Persistent PIN-page guarantee. This flag survives with the process, and keeps
    /// authentication required until the PIN page succeeds.
    /// </summary>
    private bool IsAuthenticationPending()
    {
        try
        {
            return AppSettings.Get(Defines.IS_AUTHENTICATION_PENDING, false);
        }
        catch (Exception ex)
        {
            // Treating a read error as an outstanding demand keeps the PIN page in front rather
            // than letting the session through.
            _logger.LogError(ex, "Error reading the authentication demand, assuming one is outstanding");
            return true;
        }
    }

    /// <summary>
    /// Sets the flag that makes IsAuthenticationRequiredAsync return true before it looks at any
    /// timestamp, until OnAuthenticationSuccessful clears it.
    /// </summary>
    public void DemandAuthentication(string reason)
    {
        try
        {
            AppSettings.Set(Defines.IS_AUTHENTICATION_PENDING, true);
            _logger.LogInformation("Recorded an outstanding authentication demand: " + reason);
        }
        catch (Exception ex)
        {
            // Fail closed as far as possible: if the demand cannot even be recorded, the code
            // still requires authentication in the caller's decision, and this is logged.
            _logger.LogError(ex, "FAILED to record an outstanding authentication demand (" + reason + "); the next entry may not ask for authentication");
        }
    }

    private void ClearAuthenticationPending(string reason)
    {
        try
        {
            AppSettings.Remove(Defines.IS_AUTHENTICATION_PENDING);
            _logger.LogInformation("Cleared the outstanding authentication demand: " + reason);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing the outstanding authentication demand (" + reason + ")");
        }
    }
}
