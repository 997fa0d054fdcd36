using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneZa.Infrastructure.Entities;

/// <summary>
/// Stored OTP entry; the secret is kept encrypted and the hash algorithm as the OtpHashMode value.
/// </summary>
[Table("OtpEntries")]
public class OtpEntry
{
    [Key]
    [MaxLength(64)]
    public string Id { get; set; } = string.Empty;

    [Required]
    [MaxLength(255)]
    public string AccountName { get; set; } = string.Empty;

    [MaxLength(255)]
    public string? Issuer { get; set; }

    [Required]
    [MaxLength(4096)]
    public string Secret { get; set; } = string.Empty;

    [Required]
    public int Period { get; set; }

    [Required]
    public byte Digits { get; set; }

    [Required]
    public int HashAlgorithm { get; set; }

    [Required]
    public DateTime CreationDateTime { get; set; } = DateTime.UtcNow;
}
