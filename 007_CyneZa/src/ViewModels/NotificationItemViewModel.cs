using CyneZa.Localization;
using System.Text.Json;

namespace CyneZa.ViewModels;

/// <summary>
/// Represents a single notification item with original message key and localized display text
/// </summary>
public class NotificationItemViewModel : ViewModelBase
{
    private bool _isRead;

    public int Id { get; set; }
    public string MessageKey { get; set; } = string.Empty;
    public string? MessageArguments { get; set; }
    public DateTime Timestamp { get; set; }
    
    /// <summary>
    /// Returns the timestamp converted to local time and formatted for display
    /// </summary>
    public string TimestampDisplay => Timestamp.ToLocalTime().ToString("g");
    
    /// <summary>
    /// Gets the localized display message based on the current language
    /// </summary>
    public string DisplayMessage
    {
        get
        {
            // Look up message key in localization resources
            string? localizedMessage = LocalizedResources.Instance[MessageKey];
            
            // If key not found or empty, return original message (fallback)
            if (string.IsNullOrEmpty(localizedMessage))
            {
                return MessageKey;
            }
            
            // If no message arguments, return localized message as-is
            if (string.IsNullOrEmpty(MessageArguments))
            {
                return localizedMessage;
            }
            
            // Deserialize and apply message arguments
            try
            {
                var args = JsonSerializer.Deserialize<string[]>(MessageArguments);
                if (args == null || args.Length == 0)
                {
                    return localizedMessage;
                }
                
                // Use indexed format strings (e.g., {0}, {1}) to preserve argument order
                return string.Format(localizedMessage, args);
            }
            catch
            {
                // If deserialization fails, return localized message without arguments
                return localizedMessage;
            }
        }
    }
    
    public bool IsRead
    {
        get => _isRead;
        set => SetProperty(ref _isRead, value);
    }
}
