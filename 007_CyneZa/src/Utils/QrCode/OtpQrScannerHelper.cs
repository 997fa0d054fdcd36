using OtpNet;
using System;
using System.Web;

namespace CyneZa.Utils.QrCode
{
    internal class OtpQrScannerHelper : QrScannerParser
    {
        private const string SECRET_PARAM = "secret=";
        private const string ISSUER_PARAM = "issuer=";
        private const string DIGITS_PARAM = "digits=";
        private const string PERIOD_PARAM = "period=";
        private const string ALGORITHM_PARAM = "algorithm=";
        private const string TOTP_BEGIN = @"otpauth://totp/";

        // Used in place of an unparseable scheme, so the scanned value itself, which
        // may hold an OTP secret, is never logged.
        private const string NO_SCHEME = "none";

        // Longest run of characters that may stand in for a scheme. The bound keeps a
        // pathological string from being copied into the log whole.
        private const int MAX_LOGGED_SCHEME_LENGTH = 32;

        public bool IsTOTP(string scannedText)
        {
            if (scannedText == null)
            {
                return false;
            }

            return scannedText.StartsWith(TOTP_BEGIN, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The scheme of the URL, lowercased, for logging.
        ///
        /// Returns the literal "none" when the text has no recognizable scheme, so the
        /// scanned value itself is never written to the log.
        /// </summary>
        public static string GetSchemeForLog(string? scannedText)
        {
            // A colon is required, preceded by a scheme: a letter, then letters, digits,
            // '+', '-' or '.'.
            var end = scannedText?.IndexOf(':') ?? -1;
            // end below 1 covers no colon (-1) and a leading colon (0). A colon past position 32
            // is refused, so at most 32 characters are logged.
            if (end < 1 || end > MAX_LOGGED_SCHEME_LENGTH || !char.IsAsciiLetter(scannedText![0]))
            {
                return NO_SCHEME;
            }

            for (var i = 1; i < end; i++)
            {
                var c = scannedText[i];
                if (!(char.IsAsciiLetterOrDigit(c) || c == '+' || c == '-' || c == '.'))
                {
                    return NO_SCHEME;
                }
            }

            return scannedText[..end].ToLowerInvariant();
        }

        public string GetIssuer(string scannedText)
        {
            string issuer = GetValue(ISSUER_PARAM, scannedText);

            if (string.IsNullOrEmpty(issuer))
            {
                // no issuer specified in params
                // issuer may be defined with account name, e.g. "GitHub:johndoe"
                string label = GetLabelValue(scannedText);
                // The label is split at its first colon: "GitHub:johndoe" gives issuer "GitHub".
                // An issuer parameter, when present, wins over the label.
                int i = label.IndexOf(':');
                if (i == -1)
                {
                    issuer = string.Empty; // issuer missed in params and account name
                }
                else
                {
                    issuer = label[..i];
                }
            }
            else
            {
                // GetValue has already unescaped the value; UrlDecode also turns '+' into a space.
                issuer = HttpUtility.UrlDecode(issuer);
            }

            return issuer;
        }

        public string GetAccountName(string scannedText)
        {
            string label = GetLabelValue(scannedText);
            // With no colon, IndexOf gives -1, so i is 0 and the whole label is returned as the
            // account name.
            int i = label.IndexOf(':') + 1;
            if (i == -1)
            {
                throw new Exception("Account name parameter is missed");
            }

            int count = label.Length - (i);
            return label.Substring(i, count);
        }

        public string GetSecret(string scannedText)
        {
            string value = GetValue(SECRET_PARAM, scannedText);
            return value;
        }

        public int GetDigits(string scannedText)
        {
            string value = GetValue(DIGITS_PARAM, scannedText);
            if (int.TryParse(value, out int digits))
            {
                return digits;
            }

            // Six digits when the key is absent or not an integer; any parsed integer, zero or
            // negative, is returned as is.
            return 6;
        }

        public int GetPeriod(string scannedText)
        {
            string value = GetValue(PERIOD_PARAM, scannedText);
            if (int.TryParse(value, out int period))
            {
                return period;
            }

            // Thirty seconds when the key is absent or not an integer; any parsed integer is
            // returned unchecked.
            return 30;
        }

        public OtpHashMode GetAlgorithm(string scannedText)
        {
            string value = GetValue(ALGORITHM_PARAM, scannedText);
            // Names match ignoring case, so "SHA256" gives Sha256; numeric strings also parse. An
            // absent or unknown value gives Sha1.
            if (!Enum.TryParse(value, true, out OtpHashMode algorithm))
            {
                return OtpHashMode.Sha1;
            }

            return algorithm;
        }

        private string GetLabelValue(string scannedText)
        {
            Uri uri = new Uri(scannedText);
            string label = HttpUtility.UrlDecode(uri.AbsolutePath.TrimStart('/'));
            return label;
        }
    }
}
