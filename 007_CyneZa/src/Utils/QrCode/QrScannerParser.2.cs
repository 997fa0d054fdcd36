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

        if (scannedData.Contains(param))
        {
            var valueStart = scannedData.IndexOf(param, StringComparison.OrdinalIgnoreCase) + param.Length;
            var valueEnd = scannedData.IndexOf('&', valueStart);

            if (valueStart == scannedData.Length)
            {
                return string.Empty;
            }

            if (valueEnd <= valueStart)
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
