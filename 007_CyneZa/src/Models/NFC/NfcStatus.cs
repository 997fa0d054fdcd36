/*
 * The three device NFC states reported by INativeNfcService.NfcStatus.
 */
namespace CyneZa.Models.NFC;

public enum NfcStatus
{
    Enabled = 0,
    Disabled = 1,
    Unavailable = 2,
}
