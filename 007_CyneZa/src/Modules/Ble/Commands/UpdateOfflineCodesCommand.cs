/*
 * Builds the BLE command that sends offline-code settings to a device and expects a response. The
 * constructor stores each value and packs all nine, in a fixed order, into one UTF-8 payload with
 * NUL characters between fields and the HOTP secret written as Base64.
 */
using System.Text;
using Valvavan.BLE.Common.Commands;

namespace CyneZa.Modules.Ble.Commands;

public class UpdateOfflineCodesCommand : BleOutgoingCommand
{
    public string UpdateRequestId { get; }
    public string MobileDeviceId { get; }
    public char OfflineId { get; }
    public byte[] HotpSecret { get; }
    public int CodeLength { get; }
    public int MaxCodesCount { get; }
    public string Pin { get; }
    public string Username { get; }
    public string Domain { get; }

    public UpdateOfflineCodesCommand(string updateRequestId,
        string mobileDeviceId,
        char offlineId,
        byte[] hotpSecret,
        int codeLength,
        int maxCodesCount,
        string pin,
        string username,
        string domain)
        : base((byte)BleCommands.UpdateOfflineCodes, true)
    {
        IsResponseExpected = true;
        UpdateRequestId = updateRequestId;
        MobileDeviceId = mobileDeviceId;
        OfflineId = offlineId;
        HotpSecret = hotpSecret;
        CodeLength = codeLength;
        MaxCodesCount = maxCodesCount;
        Pin = pin;
        Username = username;
        Domain = domain;

        // The receiver can only split fields by NUL, so a value containing a NUL character would
        // shift every later field.
        Payload = Encoding.UTF8.GetBytes($"{UpdateRequestId}\0{MobileDeviceId}\0{OfflineId}\0{Convert.ToBase64String(HotpSecret)}\0{CodeLength}\0{MaxCodesCount}\0{Pin}\0{Username}\0{Domain}");
    }
}
