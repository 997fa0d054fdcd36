/*
 * Groups a server URL, a JWT and an NFC protection key into one positional record; value equality
 * compares the byte array by reference, not content.
 */
using BarcodeScanning;
using Valvavan.BLE.Common.Services.Interfaces;
using CyneZa.Enums;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Modules;
using CyneZa.Pages;
using CyneZa.ViewModels.PCApp;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels.ScannerViewModels
{
    public record NfcConfigurationScannerParameters(
        string ServerUrl,
        string Jwt,
        byte[] NfcProtectionKey);
}
