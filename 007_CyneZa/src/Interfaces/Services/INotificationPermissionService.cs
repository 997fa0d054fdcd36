namespace CyneZa.Interfaces.Services;

/// <summary>
/// Ensures the app has permission to post user-visible notifications.
/// Relevant on Android 13+ (POST_NOTIFICATIONS runtime permission) and iOS 15+ (UNAuthorizationOptions).
/// On older Android versions the permission is auto-granted at install — the implementation handles that.
/// </summary>
public interface INotificationPermissionService
{
    /// <summary>
    /// Returns true if notifications are currently authorized. If not yet determined by the user,
    /// shows the system permission prompt; if previously denied, returns false without prompting.
    /// Idempotent — safe to call before every notification post.
    /// </summary>
    Task<bool> EnsureGrantedAsync();
}
