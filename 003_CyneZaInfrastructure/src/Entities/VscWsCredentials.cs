/*
 * Stores one VscWsCredentials row: login and server, optional V3 or V4 SSO account ids, HOTP
 * settings and counter, an optional PIN and HOTP secret, offline-password data and domain details.
 * WorkstationAccount refers to these rows by Id in a string list, not through a foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.Mail;

namespace CyneZa.Infrastructure.Entities;

[Table("VscWsCredentials")]
public class VscWsCredentials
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

    [Required]
    [MaxLength(255)]
    public string VscName { get; set; } = string.Empty;

    [Required]
    public byte OtpCodeLength { get; set; }

    /// <summary>
    /// Both are unsigned, so neither can go negative; no rule here ties Counter to HotpMaxCounts.
    /// </summary>
    [Required]
    public uint HotpMaxCounts { get; set; }

    [MaxLength(2048)]
    public string? Pin { get; set; }

    [Required]
    public uint Counter { get; set; }

    [Required]
    public bool HasOfflinePassword { get; set; }

    [Required]
    public char OfflineId { get; set; }

    public DateTime? LastLogonTime { get; set; }

    [MaxLength(512)]
    public string? FullDomain { get; set; }

    [MaxLength(255)]
    public string? Domain { get; set; }

    [Required]
    public bool IsCloudServer { get; set; }

    [MaxLength(4096)]
    public string? HotpSecret { get; set; }
}
