/*
 * Answers requests for notification permission; EnsureGrantedAsync finishes at once and returns
 * false, so callers always see permission as not granted.
 */
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Services
{
  public sealed class NotificationPermissionService : INotificationPermissionService
  {
    private static bool _requestedThisSession = false;

    private readonly ILogger<NotificationPermissionService> _log;

    public NotificationPermissionService(ILogger<NotificationPermissionService> log)
    {
      _log = log;
    }

    /// <inheritdoc/>
    public async Task<bool> EnsureGrantedAsync()
    {
      await Task.CompletedTask;
      return false;
    }
  }
}
