/*
 * Reads the fields of an otpauth TOTP URI from scanned QR text. Query values come from the base
 * parser's GetValue. The issuer and account name can also come from the URI path label, which is
 * URL-decoded. Missing or unparsable digits, period and algorithm fall back to 6, 30 and Sha1.
 */
using OtpNet;
using System.Web;

namespace CyneZa.Utils.QrCode;

class OtpQrScannerHelper : QrScannerParser
{
    private const string SECRET_PARAM = "secret=";
    private const string ISSUER_PARAM = "issuer=";
    private const string DIGITS_PARAM = "digits=";
    private const string PERIOD_PARAM = "period=";
    private const string ALGORITHM_PARAM = "algorithm=";
    private const string TOTP_BEGIN = "otpauth://totp/";

    public bool IsTOTP(string scannedText)
    {
        return scannedText.StartsWith(TOTP_BEGIN);
    }

    public string GetIssuer(string scannedText)
    {
        var issuer = GetValue(ISSUER_PARAM, scannedText);

        if (string.IsNullOrEmpty(issuer))
        {
            // The label is split at its first colon. For example, "Example:alice" gives the issuer
            // "Example", and a label with no colon gives an empty issuer.
            string labelValue = GetLabelValue(scannedText);
            var startSeparator = labelValue.IndexOf(':');
            if (startSeparator == -1)    // ':' is not found. issuer value is blank
                issuer = string.Empty;
            else
                issuer = labelValue.Substring(0, startSeparator);
        }
        else
        {
            // GetValue has already unescaped the value. UrlDecode additionally turns '+' into a
            // space.
            issuer = HttpUtility.UrlDecode(issuer);
        }

        return issuer;
    }

    public string GetAccountName(string scannedText)
    {
        string labelValue = GetLabelValue(scannedText);
        // With no colon, IndexOf returns -1 and startIndex is 0, so the whole label is returned.
        // For "Example:alice", startIndex is 8 and the result is "alice".
        var startIndex = labelValue.IndexOf(':') + 1;

        var separatorLength = labelValue.Length - startIndex;

        return labelValue.Substring(startIndex, separatorLength);
    }

    public string GetSecret(string scannedText)
    {
        return GetValue(SECRET_PARAM, scannedText);
    }

    public int GetDigits(string scannedText)
    {
        string digits = GetValue(DIGITS_PARAM, scannedText);
        if (!int.TryParse(digits, out int result))
        {
            return 6;
        }

        return result;
    }

    public int GetPeriod(string scannedText)
    {
        string period = GetValue(PERIOD_PARAM, scannedText);
        if (!int.TryParse(period, out int result))
        {
            return 30;
        }

        return result;
    }

    public OtpHashMode GetAlgorithm(string scannedText)
    {
        string algorithm = GetValue(ALGORITHM_PARAM, scannedText);
        // The match ignores case, so "SHA256" and "sha256" both parse.
        if (!Enum.TryParse(algorithm, true, out OtpHashMode result))
        {
            return OtpHashMode.Sha1;
        }

        return result;
    }

    private string GetLabelValue(string scannedText)
    {
        Uri myUri = new(scannedText);

        return HttpUtility.UrlDecode(myUri.AbsolutePath.TrimStart('/'));
    }
}
