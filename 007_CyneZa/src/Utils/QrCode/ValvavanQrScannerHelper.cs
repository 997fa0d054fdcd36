/*
 * Reads named parameters from a scanned QR string for three layouts: legacy (server url, user,
 * session, vault, OTP secret), version 2 (action, user, workstation, token, domain and account
 * type) and version 3 (url, request, connection, routing id and return-to-browser flag). Every
 * getter passes its key to the shared GetValue, which locates the key, takes the text up to the
 * next '&' or the end of the string, and percent-decodes it. An absent key or a key with no value
 * gives an empty string, and callers test IsVersion2 to choose which set of getters applies.
 */
using System;
using System.Linq;
using System.Web;
using CyneZa.Models.Workstations;

namespace CyneZa.Utils.QrCode
{
    internal class ValvavanQrScannerHelper : QrScannerParser
    {
        // Старый формат для QR кода 
        private const string SERVER_ADDRESS_PARAM = "url=";
        /// <summary>
        /// GetValue first checks for a key with a case-sensitive Contains, so a key must appear in
        /// the scanned text with exactly the casing written here, for example "userid=" and
        /// "sessionId=".
        /// </summary>
        private const string USERID_PARAM = "userid=";
        private const string SESSIONID_PARAM = "sessionId=";
        private const string VAULTID_PARAM = "vaultid=";
        private const string OTPSECRET_PARAM = "secret=";

        // Новый формат
        private const string ACTION_PARAM = "action=";
        private const string USER_NAME_PARAM = "username=";
        private const string WORKSTATION_ID_PARAM = "wid=";
        /// <summary>
        /// IndexOfKey skips any match preceded by a letter, digit, '-' or '_', so in
        /// "?username=bob&amp;name=PC" this key matches the second occurrence and yields "PC", not
        /// part of "username=".
        /// </summary>
        private const string WORKSTATION_NAME_PARAM = "name=";
        private const string TOKEN_PARAM = "token=";

        /// <summary>
        /// The same boundary rule keeps this key from matching inside "fulldomain=": in
        /// "fulldomain=a.b&amp;domain=A" it yields "A".
        /// </summary>
        private const string DOMAIN_PARAM = "domain=";
        private const string FULL_DOMAIN_PARAM = "fulldomain="; // Интернет-сайт Active Directory, к которому присоединен компьютер, если он есть.
        private const string ACCOUNT_TYPE_PARAM = "accounttype=";

        private const string VERSION_PARAM = "v=";

        /// <summary>
        /// This is the same key text as SERVER_ADDRESS_PARAM, so GetUrl and GetServerUrl always
        /// return the same value for the same input.
        /// </summary>
        private const string URL_PARAM = "url=";
        private const string REQUEST_ID_PARAM = "requestId=";
        private const string CONNECTION_ID_PARAM = "connectionId=";

        private const string ROUTING_ID_PARAM = "routingId=";

        private const string RETURN_TO_BROWSER_PARAM = "returnToBrowser=";

        #region LEGACY Handlers
        public string GetServerUrl(string scannedData)
        {
            string value = GetValue(SERVER_ADDRESS_PARAM, scannedData);
            return value;
        }
        public string GetUserId(string scannedData)
        {
            string value = GetValue(USERID_PARAM, scannedData);
            return value;
        }
        public string GetSessionId(string scannedData)
        {
            string value = GetValue(SESSIONID_PARAM, scannedData);
            return value;
        }
        public string GetVaultId(string scannedData)
        {
            string value = GetValue(VAULTID_PARAM, scannedData);
            return value;
        }
        public string GetOtpSecret(string scannedData)
        {
            string value = GetValue(OTPSECRET_PARAM, scannedData);
            return value;
        }
        #endregion

        #region V2 Handlers
        public string GetAction(string scannedData)
        {
            string value = GetValue(ACTION_PARAM, scannedData);
            return value;
        }
        public string GetUserName(string scannedData)
        {
            string value = GetValue(USER_NAME_PARAM, scannedData);
            return value;
        }
        public string GetWorkstationId(string scannedData)
        {
            string value = GetValue(WORKSTATION_ID_PARAM, scannedData);
            return value;
        }
        public string GetWorkstationName(string scannedData)
        {
            string value = GetValue(WORKSTATION_NAME_PARAM, scannedData);
            return value;
        }
        public string GetToken(string scannedData)
        {
            string value = GetValue(TOKEN_PARAM, scannedData);
            return value;
        }
        public string GetDomain(string scannedData)
        {
            string value = GetValue(DOMAIN_PARAM, scannedData);
            return value;
        }
        public string GetFullDomain(string scannedData)
        {
            string value = GetValue(FULL_DOMAIN_PARAM, scannedData);
            return value;
        }
        /// <summary>
        /// An empty or missing value gives AccountType.None; any other text goes to Enum.Parse,
        /// which matches member names case-sensitively, also accepts numeric strings, and throws
        /// ArgumentException for anything else.
        /// </summary>
        public AccountType GetAccountType(string scannedData)
        {
            string value = GetValue(ACCOUNT_TYPE_PARAM, scannedData);
            if (string.IsNullOrEmpty(value))
            {
                return AccountType.None;
            }

            return (AccountType)Enum.Parse(typeof(AccountType), value);
        }
        public bool IsVersion2(string scannedData)
        {
            // Only the exact decoded text "2" counts; "2.0", " 2" or an absent key all return
            // false.
            string value = GetValue(VERSION_PARAM, scannedData);
            return value == "2";
        }
        #endregion

        #region V3 Handlers
        /// <summary>
        /// WebSocket server address to connect to, URL-encoded inside QR code
        /// </summary>
        public string GetUrl(string scannedData)
        {
            string value = GetValue(URL_PARAM, scannedData);
            return value;
        }

        /// <summary>
        /// Unique ID of a PC's request to the proximity service
        /// </summary>
        public string GetRequestId(string scannedData)
        {
            string value = GetValue(REQUEST_ID_PARAM, scannedData);
            return value;
        }

        /// <summary>
        /// Unique ID of a PC's websocket connection to the proximity service
        /// </summary>
        public string GetServerConnectionId(string scannedData)
        {
            string value = GetValue(CONNECTION_ID_PARAM, scannedData);
            return value;
        }

        /// <summary>
        /// Opaque reconnect token issued by the workstation.
        /// </summary>
        public string GetRoutingId(string scannedData)
        {
            var value = GetValue(ROUTING_ID_PARAM, scannedData);
            return value;
        }

        /// <summary>
        /// Reads the return-to-browser flag from the QR; false when absent or unparseable.
        /// </summary>
        public bool GetReturnToBrowser(string scannedData)
        {
            // bool.TryParse accepts "true" or "false" in any letter case, so "True" gives true,
            // while "1", "yes", an empty value or a missing key all give false.
            return bool.TryParse(GetValue(RETURN_TO_BROWSER_PARAM, scannedData), out var value)
                && value;
        }
        #endregion
    }
}
