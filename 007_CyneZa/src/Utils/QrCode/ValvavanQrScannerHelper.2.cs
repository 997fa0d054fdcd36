/*
 * Reads the parameters of the app's own QR codes. These include the server, user, session, vault,
 * workstation, account and request identifiers. Each getter runs the base parser's GetValue with
 * one key, and the results are unescaped strings, or empty when the key is absent. Because of the
 * base parser's boundary check, keys that end another key can sit side by side. Typed getters turn
 * the raw string into an AccountType or a bool.
 */
using CyneZa.Models.Workstations;

namespace CyneZa.Utils.QrCode;

class ValvavanQrScannerHelper : QrScannerParser
{
    /// <summary>
    /// This has the same key as URL_PARAM, so GetServerUrl and GetUrl return the same value.
    /// </summary>
    private const string SERVER_ADDRESS_PARAM = "url=";
    private const string USERID_PARAM = "userid=";
    private const string SESSIONID_PARAM = "sessionId=";
    private const string VAULTID_PARAM = "vaultid=";
    private const string OTPSECRET_PARAM = "secret=";
    private const string ACTION_PARAM = "action=";
    private const string USER_NAME_PARAM = "username=";
    private const string WORKSTATION_ID_PARAM = "wid=";
    /// <summary>
    /// "name=" also ends "username=". The boundary check in GetValue skips the match inside
    /// "username=" and finds the standalone key.
    /// </summary>
    private const string WORKSTATION_NAME_PARAM = "name=";
    private const string TOKEN_PARAM = "token=";
    /// <summary>
    /// "domain=" ends "fulldomain=". The boundary check keeps GetDomain and GetFullDomain apart,
    /// whatever their order in the text.
    /// </summary>
    private const string DOMAIN_PARAM = "domain=";
    private const string FULL_DOMAIN_PARAM = "fulldomain=";
    private const string ACCOUNT_TYPE_PARAM = "accounttype=";
    /// <summary>
    /// The boundary check stops "v=" from matching inside keys such as "dev=".
    /// </summary>
    private const string VERSION_PARAM = "v=";

    private const string URL_PARAM = "url=";
    private const string REQUEST_ID_PARAM = "requestId=";
    private const string CONNECTION_ID_PARAM = "connectionId=";
    private const string ROUTING_ID_PARAM = "routingId=";
    private const string RETURN_TO_BROWSER_PARAM = "returnToBrowser=";

    public string GetServerUrl(string scannedData)
    {
        return GetValue(SERVER_ADDRESS_PARAM, scannedData);
    }

    public string GetUserId(string scannedData)
    {
        return GetValue(USERID_PARAM, scannedData);
    }

    public string GetSessionId(string scannedData)
    {
        return GetValue(SESSIONID_PARAM, scannedData);
    }

    public string GetVaultId(string scannedData)
    {
        return GetValue(VAULTID_PARAM, scannedData);
    }

    public string GetOtpSecret(string scannedData)
    {
        return GetValue(OTPSECRET_PARAM, scannedData);
    }

    public string GetAction(string scannedData)
    {
        return GetValue(ACTION_PARAM, scannedData);
    }

    public string GetUserName(string scannedData)
    {
        return GetValue(USER_NAME_PARAM, scannedData);
    }

    public string GetWorkstationId(string scannedData)
    {
        return GetValue(WORKSTATION_ID_PARAM, scannedData);
    }

    public string GetWorkstationName(string scannedData)
    {
        return GetValue(WORKSTATION_NAME_PARAM, scannedData);
    }

    public string GetToken(string scannedData)
    {
        return GetValue(TOKEN_PARAM, scannedData);
    }

    public string GetDomain(string scannedData)
    {
        return GetValue(DOMAIN_PARAM, scannedData);
    }

    public string GetFullDomain(string scannedData)
    {
        return GetValue(FULL_DOMAIN_PARAM, scannedData);
    }

    public AccountType GetAccountType(string scannedData)
    {
        var value = GetValue(ACCOUNT_TYPE_PARAM, scannedData);

        if (string.IsNullOrEmpty(value))
            return AccountType.None;
        else
            return (AccountType)Enum.Parse(typeof(AccountType), value);
    }

    public bool IsVersion2(string scannedData)
    {
        var value = GetValue(VERSION_PARAM, scannedData);
        // Only the exact value "2" counts, so "2.0" or an absent key gives false.
        return value == "2";
    }

    // new parameters

    public string GetUrl(string scannedData)
    {
        return GetValue(URL_PARAM, scannedData);
    }

    public string GetRequestId(string scannedData)
    {
        return GetValue(REQUEST_ID_PARAM, scannedData);
    }

    public string GetServerConnectionId(string scannedData)
    {
        return GetValue(CONNECTION_ID_PARAM, scannedData);
    }

    public string GetRoutingId(string scannedData)
    {
        return GetValue(ROUTING_ID_PARAM, scannedData);
    }

    public bool GetReturnToBrowser(string scannedData)
    {
        var value = GetValue(RETURN_TO_BROWSER_PARAM, scannedData);
        // bool.TryParse accepts "true" in any case. Absent or other values give false.
        return bool.TryParse(value, out bool result) && result;
    }
}
