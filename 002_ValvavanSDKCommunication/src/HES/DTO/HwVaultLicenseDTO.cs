/*
 * Serializable license record linking license Data bytes to a device and an order; import, apply
 * and end dates are nullable and stay null when unset.
 */
using System;

namespace Valvavan.SDK.Communication.HES.DTO
{
    [Serializable]
    public class HwVaultLicenseDTO
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public string LicenseOrderId { get; set; }
        public DateTime? ImportedAt { get; set; }
        public DateTime? AppliedAt { get; set; }
        public DateTime? EndDate { get; set; } 
        public byte[] Data { get; set; }
    }
}
