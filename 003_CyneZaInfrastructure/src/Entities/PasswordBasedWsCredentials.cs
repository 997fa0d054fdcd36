using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneZa.Infrastructure.Entities;

[Table("PasswordBasedWsCredentials")]
public class PasswordBasedWsCredentials
{
    [Key]
    [MaxLength(64)]
    public string Id { get; set; } = string.Empty;

    [MaxLength(64)]
    public string? V3SSOAccountId { get; set; }

    [MaxLength(64)]
    public string? V4SSOAccountId { get; set; }

    [Required]
    [MaxLength(255)]
    public string Login { get; set; } = string.Empty;

    [Required]
    [MaxLength(512)]
    public string ServerUrl { get; set; } = string.Empty;

    [Required]
    public DateTime CreatedDateTime { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Encrypted password; empty when none is stored.
    /// </summary>
    [MaxLength(4096)]
    public string Password { get; set; } = string.Empty;

    [MaxLength(255)]
    public string? Domain { get; set; }

    /// <summary>
    /// The AccountType value.
    /// </summary>
    [Required]
    public int Type { get; set; }

    [Required]
    public bool IsEditable { get; set; } = true;

    [Required]
    public bool IsCloudServer { get; set; }

    [Required]
    public DateTime LastModifiedPasswordDateTime { get; set; } = DateTime.UtcNow;

    [MaxLength(64)]
    public string? ServerAccountId { get; set; }

    [MaxLength(32)]
    public string? ServerAccountType { get; set; }
}
