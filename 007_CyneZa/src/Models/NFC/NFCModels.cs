using System;
using System.Collections.Generic;

namespace CyneZa.Models.NFC
{
    /// <summary>
    /// Represents an NDEF record from an NFC tag
    /// </summary>
    public class NdefRecord
    {
        /// <summary>
        /// The type of the NDEF record (e.g., "T" for text, "U" for URI)
        /// </summary>
        public string Type { get; set; } = "T";

        /// <summary>
        /// The payload data of the NDEF record
        /// </summary>
        public byte[]? Payload { get; set; }

        /// <summary>
        /// The identifier of the NDEF record
        /// </summary>
        public string Identifier { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents the result of reading an NFC tag
    /// </summary>
    public class NfcScanResult
    {
        /// <summary>
        /// Collection of NDEF records read from the tag
        /// </summary>
        public List<NdefRecord> Records { get; set; } = new();
    }

    /// <summary>
    /// Represents information about an NFC tag
    /// </summary>
    public class NfcTagInfo
    {
        /// <summary>
        /// Unique identifier of the NFC tag (Tag ID)
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// List of supported NFC technologies and standards
        /// </summary>
        public string[]? TechList { get; set; }

        /// <summary>
        /// Type of the NFC tag (e.g., NTAG213, etc.)
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Indicates whether the tag can be written to
        /// </summary>
        public bool IsWritable { get; set; }

        /// <summary>
        /// Size of the tag's memory in bytes
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Content stored on the tag (may be base64 encoded)
        /// </summary>
        public string? Content { get; set; }
    }

    /// <summary>
    /// Represents information about an NFC tag
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// Unique identifier of the NFC tag (Tag ID)
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// List of supported NFC technologies and standards
        /// </summary>
        public string[]? TechList { get; set; }

        /// <summary>
        /// Type of the NFC tag (e.g., NTAG213, etc.)
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Indicates whether the tag can be written to
        /// </summary>
        public bool IsWritable { get; set; }

        /// <summary>
        /// Size of the tag's memory in bytes
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Content stored on the tag (may be base64 encoded)
        /// </summary>
        public string? Content { get; set; }

        /// <summary>
        /// Indicates whether the tag is password protected (NTAG213 specific)
        /// </summary>
        public bool IsPasswordProtected { get; set; }

        /// <summary>
        /// Indicates whether the tag supports password protection (NTAG213 specific)
        /// </summary>
        public bool SupportsPasswordProtection { get; set; }
    }

    /// <summary>
    /// Event arguments for NFC tag detection events
    /// </summary>
    public class TagDetectedEventArgs : EventArgs
    {
        /// <summary>
        /// The detected NFC tag object from the platform implementation
        /// </summary>
        public object? Tag { get; set; }

        /// <summary>
        /// Information about the detected NFC tag including ID, tech list, type, and capabilities
        /// </summary>
        public NfcTagInfo? TagInfo { get; set; }
    }

}
