using CyneZa.Infrastructure.Entities;

namespace CyneZa.Interfaces.Services;

/// <summary>
/// Public API for the local notifications subsystem.
/// Create persists an action-needed notification and posts an OS banner.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Raised when the number of unread notifications changes.
    /// </summary>
    event EventHandler UnreadCountChanged;

    /// <summary>
    /// Persists an action-needed notification and posts an OS banner (best-effort).
    /// </summary>
    /// <returns>The persisted row id, or 0 if persistence failed.</returns>
    Task<int> CreateAsync(string messageKey, params object[] formatArguments);

    /// <summary>Returns all persisted notifications.</summary>
    Task<IEnumerable<Notification>> GetAllAsync();

    /// <summary>
    /// Returns persisted notifications whose IsRead is false.
    /// </summary>
    Task<IEnumerable<Notification>> GetUnreadAsync();

    /// <summary>Returns a single notification by id, or null if not found.</summary>
    Task<Notification?> GetByIdAsync(int id);

    /// <summary>Marks a single notification as read. Returns false if no row matched the id.</summary>
    Task<bool> MarkAsReadAsync(int id);

    /// <summary>Marks every unread notification as read.</summary>
    Task MarkAllAsReadAsync();

    /// <summary>Deletes a single notification by id. Returns false if no row matched the id.</summary>
    Task<bool> DeleteAsync(int id);

    /// <summary>Deletes all notifications.</summary>
    Task DeleteAllAsync();
}
