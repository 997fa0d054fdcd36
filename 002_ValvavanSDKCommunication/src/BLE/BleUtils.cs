namespace Valvavan.SDK.Communication.BLE
{
    public static class BleUtils
    {
        /// <summary>
        /// Id of one channel on a connection: "connectionId:channelNo".
        /// </summary>
        public static string ConnectionIdToChannelId(string connectionId, byte channelNo)
        {
            return $"{connectionId}:{channelNo}";
        }
    }
}
