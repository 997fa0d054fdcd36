namespace Valvavan.SDK.Communication.Device.Exchange
{
    /// <summary>
    /// Represent request to device. Used to prepare parameters for SecureConnectionService.EncryptBroadcast() call
    /// </summary>
    public interface IRequestToDevice
    {
        /// <summary>
        /// Device channel to which request should be sent
        /// </summary>
        byte ChannelNo { get; }
        /// <summary>
        /// Call when request was built and ready to be sent to device
        /// </summary>
        /// <returns></returns>
        EncryptedRequest GetEncryptedRequest();
        /// <summary>
        /// Decrypts response after it has been received from device
        /// </summary>
        /// <param name="responseData"></param>
        MessageBuffer GetDecryptedResponseBuffer(byte[] responseData);
    }
}
