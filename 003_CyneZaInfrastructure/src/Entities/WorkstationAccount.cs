/*
 * Stores one workstation entry with its desktop name, an optional BLE device id and the Ids of the
 * credential rows attached to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneZa.Infrastructure.Entities;

[Table("WorkstationAccounts")]
public class WorkstationAccount
{
    [Key]
    [MaxLength(64)]
    public string Id { get; set; } = string.Empty;

    [Required]
    [MaxLength(255)]
    public string WorkstationId { get; set; } = string.Empty;

    [Required]
    [MaxLength(255)]
    public string DesktopName { get; set; } = string.Empty;

    public Guid? BleDeviceId { get; set; }

    /// <summary>
    /// Plain string lists, not relationships: nothing checks that each Id exists, and deleting a
    /// credential leaves its Id here.
    /// </summary>
    public List<string> PasswordBasedWsCredentialsIds { get; set; } = [];

    public List<string> VscWsCredentialsIds { get; set; } = [];

    [Required]
    public DateTime CreatedDateTime { get; set; } = DateTime.UtcNow;
}
