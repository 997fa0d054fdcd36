/*
 * Keeps app notifications in the database and reads, marks and deletes them, with each call
 * opening its own short-lived context from the factory. A notification is stored as a message key
 * plus its format arguments flattened to a JSON array of strings, so the display text can be built
 * from the key later. Each method that adds, marks or removes rows raises UnreadCountChanged after
 * a successful save, so listeners can refresh a badge or count; the read methods never raise it.
 * Lists come back newest first by UTC timestamp.
 */
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CyneZa.Services
{
  /// <summary>
  /// Implementation of notification service
  /// </summary>
  internal class NotificationService : INotificationService
  {
    /// <summary>
    /// Uses a factory rather than one shared context, so each method starts with a fresh context
    /// and no tracked entities carry over between calls.
    /// </summary>
    private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
    private readonly ILogger<NotificationService> _logger;

    /// <summary>
    /// Initializes a new instance of the NotificationService class
    /// </summary>
    /// <param name="dbContextFactory">Database context factory</param>
    /// <param name="logger">Logger instance</param>
    public NotificationService(
        IDbContextFactory<ApplicationContext> dbContextFactory,
        ILogger<NotificationService> logger)
    {
      _dbContextFactory = dbContextFactory;
      _logger = logger;
    }

    /// <inheritdoc/>
    public async Task<int> CreateAsync(string messageKey, params object[] formatArguments)
    {
      // Blank keys are rejected before any database work; a key of only spaces also fails, because
      // IsNullOrWhiteSpace counts it as empty.
      if (string.IsNullOrWhiteSpace(messageKey))
      {
        throw new ArgumentException("Message key cannot be null or empty", nameof(messageKey));
      }

      using var dbContext = await _dbContextFactory.CreateDbContextAsync();

      try
      {
        string? messageArguments = null;
        
        // A null or empty argument list leaves MessageArguments null instead of storing an empty
        // JSON array.
        if (formatArguments != null && formatArguments.Length > 0)
        {
          // Each argument is stored as its string form, with null turned into an empty string; for
          // example (5, null, "x") is stored as ["5","","x"].
          var stringArguments = formatArguments.Select(a => a?.ToString() ?? "").ToArray();
          messageArguments = JsonConvert.SerializeObject(stringArguments);
        }

        // The key is trimmed when stored but logged untrimmed below; the timestamp is UTC and new
        // entries start unread.
        var notification = new Notification
        {
          MessageKey = messageKey.Trim(),
          MessageArguments = messageArguments,
          Timestamp = DateTime.UtcNow,
          IsRead = false
        };

        await dbContext.Notifications.AddAsync(notification);
        // The Id is read only after this save, so the value logged and returned is the key the
        // stored row received.
        await dbContext.SaveChangesAsync();

        _logger.LogInformation("Created notification with ID {Id}, key {MessageKey}", notification.Id, messageKey);

        // Raised only once the save has succeeded; an exception above skips it.
        RaiseUnreadCountChanged();

        return notification.Id;
      }
      finally
      {
        if (dbContext is not null)
        {
          await dbContext.DisposeAsync();
        }
      }
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<Notification>> GetAllAsync()
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();

      try
      {
        // Read without tracking, because the list outlives the context and no changes are saved
        // through it.
        var notifications = await dbContext.Notifications
            .AsNoTracking()
            .OrderByDescending(n => n.Timestamp)
            .ToListAsync();

        return notifications;
      }
      finally
      {
        if (dbContext is not null)
        {
          await dbContext.DisposeAsync();
        }
      }
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<Notification>> GetUnreadAsync()
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();

      try
      {
        // The IsRead filter runs in the database, and the result is newest first, as in
        // GetAllAsync.
        var notifications = await dbContext.Notifications
            .AsNoTracking()
            .Where(n => !n.IsRead)
            .OrderByDescending(n => n.Timestamp)
            .ToListAsync();

        return notifications;
      }
      finally
      {
        if (dbContext is not null)
        {
          await dbContext.DisposeAsync();
        }
      }
    }

    /// <inheritdoc/>
    public async Task<Notification?> GetByIdAsync(int id)
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();

      try
      {
        // FindAsync looks up the primary key and gives null when no row matches; the context is
        // disposed before the caller gets the entity, so changes to it are not saved by this call.
        var notification = await dbContext.Notifications.FindAsync(id);
        return notification;
      }
      finally
      {
        if (dbContext is not null)
        {
          await dbContext.DisposeAsync();
        }
      }
    }

    /// <inheritdoc/>
    public async Task<bool> MarkAsReadAsync(int id)
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();

      try
      {
        var notification = await dbContext.Notifications.FindAsync(id);

        // A missing ID is reported as false rather than thrown, and no event is raised.
        if (notification is null)
        {
          _logger.LogWarning($"Notification with ID {id} not found for marking as read");
          return false;
        }

        // The entity is tracked, so setting the flag and saving writes the update; an already read
        // notification is still saved and still raises the event.
        notification.IsRead = true;
        await dbContext.SaveChangesAsync();

        _logger.LogInformation($"Marked notification with ID {id} as read");

        RaiseUnreadCountChanged();

        return true;
      }
      finally
      {
        if (dbContext is not null)
        {
          await dbContext.DisposeAsync();
        }
      }
    }

    /// <inheritdoc/>
    public async Task MarkAllAsReadAsync()
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();

      try
      {
        // Loaded with tracking so the flag changes below are picked up by the save; with no unread
        // rows the save writes nothing but the event still fires.
        var unreadNotifications = await dbContext.Notifications
            .Where(n => !n.IsRead)
            .ToListAsync();

        foreach (var notification in unreadNotifications)
        {
          notification.IsRead = true;
        }

        await dbContext.SaveChangesAsync();

        _logger.LogInformation($"Marked {unreadNotifications.Count} notification(s) as read");

        RaiseUnreadCountChanged();
      }
      finally
      {
        if (dbContext is not null)
        {
          await dbContext.DisposeAsync();
        }
      }
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteAsync(int id)
    {
      // Unlike the mark methods, any failure here, including a database error, is logged and
      // returned as false, the same value as a missing ID.
      try
      {
        using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        try
        {
          var notification = await dbContext.Notifications.FindAsync(id);

          if (notification is null)
          {
            _logger.LogWarning($"Notification with ID {id} not found for deletion");
            return false;
          }

          dbContext.Notifications.Remove(notification);
          await dbContext.SaveChangesAsync();

          _logger.LogInformation($"Deleted notification with ID {id}");

          RaiseUnreadCountChanged();

          return true;
        }
        finally
        {
          if (dbContext is not null)
          {
            await dbContext.DisposeAsync();
          }
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, $"Error deleting notification with ID {id}");
        return false;
      }
    }

    /// <inheritdoc/>
    public async Task DeleteAllAsync()
    {
      try
      {
        using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        try
        {
          // Every row is loaded and removed through the change tracker; an empty table still
          // saves, logs 0 and raises the event.
          var notifications = await dbContext.Notifications.ToListAsync();
          dbContext.Notifications.RemoveRange(notifications);
          await dbContext.SaveChangesAsync();

          _logger.LogInformation($"Deleted {notifications.Count} notification(s)");

          RaiseUnreadCountChanged();
        }
        finally
        {
          if (dbContext is not null)
          {
            await dbContext.DisposeAsync();
          }
        }
      }
      catch (Exception ex)
      {
        // Logged and rethrown, so callers still see the failure, unlike DeleteAsync, which turns
        // it into false.
        _logger.LogError(ex, "Error deleting all notifications");
        throw;
      }
    }

    /// <inheritdoc/>
    public event EventHandler? UnreadCountChanged;

    /// <summary>
    /// Raises the UnreadCountChanged event
    /// </summary>
    private void RaiseUnreadCountChanged()
    {
      // The null-conditional call makes this a no-op when nothing is subscribed; handlers run
      // synchronously inside the operation that raised the event.
      UnreadCountChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
