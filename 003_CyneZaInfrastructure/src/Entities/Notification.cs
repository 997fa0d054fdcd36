using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneZa.Infrastructure.Entities;

/// <summary>
/// A notification shown to the user: a resource key plus its format arguments as a JSON array.
/// </summary>
[Table("Notifications")]
public class Notification
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    [Required]
    [MaxLength(255)]
    public string MessageKey { get; set; } = string.Empty;

    public string? MessageArguments { get; set; }

    [Required]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    [Required]
    public bool IsRead { get; set; }
}
