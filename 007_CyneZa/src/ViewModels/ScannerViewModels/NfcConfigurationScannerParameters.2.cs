/*
 * Positional record grouping a server URL, a JWT and a key byte array.
 */
namespace CyneZa.ViewModels.ScannerViewModels
{
    public record NfcConfigurationScannerParameters(
        string ServerUrl,
        string Jwt,
        byte[] NfcProtectionKey
    );
}
