namespace CyneZa.Communication
{
    /// <summary>
    /// A message relayed by the server hub: the sender's connection id, the serialized message and
    /// the full name of its type.
    /// </summary>
    public class TransferDataObject
    {
        public TransferDataObject(string senderId, string serializedData, string dataType)
        {
            SenderId = senderId;
            SerializedData = serializedData;
            DataType = dataType;
        }

        public string SenderId { get; }
        public string SerializedData { get; }
        public string DataType { get; }
    }
}
