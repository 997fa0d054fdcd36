/*
 * Adds an extension on the MAUI handler collection that returns it unchanged, so calls can chain.
 */
namespace BarcodeScanner.Mobile;

public static class BarcodeScannerHandlerExtensions
{
    public static Microsoft.Maui.Hosting.IMauiHandlersCollection AddBarcodeScannerHandler(this Microsoft.Maui.Hosting.IMauiHandlersCollection handlers) => handlers;
}
