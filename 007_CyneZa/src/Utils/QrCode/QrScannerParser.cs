using System;
using System.Web;

namespace CyneZa.Utils.QrCode
{
    abstract class QrScannerParser
    {
        /// <summary>
        /// Parses scanned QR data for value and decoded string.
        /// </summary>
        /// <param name="param">parameter to get value by</param>
        /// <param name="scannedData">scanned data</param>
        /// <returns>decoded value; empty string when the parameter is absent or has no value</returns>
        protected string GetValue(string param, string scannedData)
        {
            if (scannedData is null)
            {
                return string.Empty;
            }

            string value;
            // Contains is ordinal and case-sensitive, while the position search ignores case. With
            // both "Secret=" and "secret=" present, the earlier one is read.
            if (scannedData.Contains(param))
            {
                int indexOfParam = IndexOfKey(param, scannedData);
                if (indexOfParam < 0) // param only found inside a longer key
                    return string.Empty;
                int lastIndexOfParam = indexOfParam + param.Length;
                // A value ends at the next '&' after its key.
                int lastIndexOfValue = scannedData.IndexOf('&', lastIndexOfParam);

                // "secret=" at the very end of the text yields an empty value.
                if (lastIndexOfParam == scannedData.Length) // param value is "empty" - nothing after url
                    return string.Empty;

                // With no '&' after the key, IndexOf gives -1, so the value runs to the end of the
                // text.
                if (lastIndexOfValue < lastIndexOfParam) // reached end of string before finding end of value
                    lastIndexOfValue = scannedData.Length;

                var buff = scannedData.Substring(lastIndexOfParam, lastIndexOfValue - lastIndexOfParam);
                value = buff == "&" ? scannedData : buff;
            }
            else // param not found - empty value
            {
                value = string.Empty;
            }

            // %XX sequences are decoded; '+' is kept as is.
            var result = Uri.UnescapeDataString(value);
            return result;
        }

        private static int IndexOfKey(string param, string scannedData)
        {
            int index = scannedData.IndexOf(param, StringComparison.InvariantCultureIgnoreCase);
            if (param.Length == 0 || !char.IsLetterOrDigit(param[0]))
                return index;
            while (index > 0)
            {
                char before = scannedData[index - 1];
                if (!char.IsLetterOrDigit(before) && before != '-' && before != '_')
                    break;
                index = scannedData.IndexOf(param, index + 1, StringComparison.InvariantCultureIgnoreCase);
            }
            return index;
        }
    }
}
