/*
 * Base for the QR parsers. It extracts one "key=" value from scanned text, ending at the next '&'
 * or at the end of the text, and then percent-unescapes it.
 */
namespace CyneZa.Utils.QrCode;

abstract class QrScannerParser
{
    protected string GetValue(string param, string scannedData)
    {
        if (scannedData == null)
        {
            return string.Empty;
        }

        var temp = string.Empty;

        // This presence test is case-sensitive, while the position searches below ignore case.
        if (scannedData.Contains(param))
        {
            var keyIndex = scannedData.IndexOf(param, StringComparison.OrdinalIgnoreCase);
            // Skips matches preceded by a letter, digit, '-' or '_', so a key does not match
            // inside a longer one. With "fulldomain=a&domain=b", the key "domain=" first hits
            // inside "fulldomain", then matches after '&' and yields "b".
            while (keyIndex > 0 && (char.IsLetterOrDigit(scannedData[keyIndex - 1]) || scannedData[keyIndex - 1] is '-' or '_'))
                keyIndex = scannedData.IndexOf(param, keyIndex + 1, StringComparison.OrdinalIgnoreCase);
            if (keyIndex < 0)
                return string.Empty;
            var valueStart = keyIndex + param.Length;
            var valueEnd = scannedData.IndexOf('&', valueStart);

            // A key at the very end of the text has an empty value.
            if (valueStart == scannedData.Length)
            {
                return string.Empty;
            }

            if (valueEnd < valueStart)
            {
                valueEnd = scannedData.Length;
            }

            temp = scannedData.Substring(valueStart, valueEnd - valueStart);

            if (temp == "&")
            {
                temp = scannedData;
            }
        }

        var result = Uri.UnescapeDataString(temp);

        return result;
    }
}
