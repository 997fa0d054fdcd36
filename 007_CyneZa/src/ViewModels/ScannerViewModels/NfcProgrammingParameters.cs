namespace CyneZa.ViewModels.ScannerViewModels
{
    /// <summary>
    /// Handed to the NFC programming page: the workstation the tag is programmed for and the NFC
    /// protection key from the scanned configuration code.
    /// </summary>
    public record NfcProgrammingParameters(
        string WorkstationId,
        byte[] NfcProtectionKey
    );
}
