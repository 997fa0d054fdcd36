using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneZa.Infrastructure.Entities;

[Table("ValvavanSSOAccounts")]
public class ValvavanSSOAccount
{
    [Key]
    [MaxLength(64)]
    public string Id { get; set; } = string.Empty;

    [MaxLength(255)]
    public string? UserId { get; set; }

    [MaxLength(255)]
    public string? UserName { get; set; }

    [MaxLength(512)]
    public string? ServerUrl { get; set; }

    [MaxLength(255)]
    public string? SwVaultId { get; set; }

    [Required]
    public DateTime CreatedDateTime { get; set; } = DateTime.UtcNow;

    [Required]
    public DateTime LastLogonDateTime { get; set; }

    [Required]
    public bool IsMigratedToV4 { get; set; }

    public DateTime? V4MigrationDate { get; set; }
}
