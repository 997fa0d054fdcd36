using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneZa.Infrastructure.Entities;

/// <summary>
/// A passkey credential held by the authenticator. CredentialId, ServiceName, UserHandle, Counter
/// and Keys are stored encrypted (base64 text); RpId and DisplayName stay plain for lookups.
/// </summary>
[Table("Fido2Credentials")]
public class AuthenticatorFido2Credential
{
    [Key]
    [MaxLength(64)]
    public string Id { get; set; } = string.Empty;

    [Required]
    public string CredentialId { get; set; } = string.Empty;

    [Required]
    [MaxLength(255)]
    public string RpId { get; set; } = string.Empty;

    public string ServiceName { get; set; } = string.Empty;

    public string UserHandle { get; set; } = string.Empty;

    [MaxLength(255)]
    public string DisplayName { get; set; } = string.Empty;

    public string Counter { get; set; } = string.Empty;

    public string Keys { get; set; } = string.Empty;

    [Required]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? LastLogonDateTime { get; set; }

    [Required]
    public bool IsActive { get; set; } = true;
}
