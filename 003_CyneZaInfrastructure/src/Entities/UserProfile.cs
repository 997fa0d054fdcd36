/*
 * Holds one user profile row: feature switches, an app session lifetime, a default flag, the
 * required FIDO2 credential it is tied to, and its last sync time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.Mail;

namespace CyneZa.Infrastructure.Entities;

[Table("UserProfiles")]
public class UserProfile
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    [Required]
    public bool IsSsoAccountsManagementEnabled { get; set; } 

    [Required]
    public bool CanConfigureNfc { get; set; }

    [Required]
    public int AppAuthSessionLifetime { get; set; }

    [Required]
    public bool IsDefault { get; set; }

    [ForeignKey("Fido2CredentialId")]
    public AuthenticatorFido2Credential? Fido2Credential { get; set; }

    [Required]
    [MaxLength(64)]
    public string Fido2CredentialId { get; set; } = string.Empty;

    /// <summary>
    /// Set in UTC when the object is constructed, not when the row is saved.
    /// </summary>
    [Required]
    public DateTime LastSyncedAt { get; set; } = DateTime.UtcNow;
}
