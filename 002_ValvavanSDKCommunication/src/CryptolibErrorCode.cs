namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// Each value plus 0xC8 gives the ValvavanErrorCode of the same name: 0x01 becomes 0xC9, 0x0A
    /// becomes 0xD2.
    /// </summary>
    public enum CryptolibErrorCode : byte
    {
        ERR_SC_INVALID_PARAMS = 0x01,
        ERR_SC_INVALID_LENGTH = 0x02,
        ERR_SC_INVALID_PUBKEY = 0x03,
        ERR_SC_INVALID_BUFSIZE = 0x04,
        ERR_SC_INVALID_SO = 0x05,
        ERR_SC_INVALID_STATE = 0x06,
        ERR_SC_INVALID_PRIVKEY = 0x07,
        ERR_SC_INVALID_SIGNATURE = 0x08,
        ERR_SC_WRONG_SECRET = 0x09,             // ECIES only
        ERR_SC_NO_RNG_FUNCTION = 0x0A,
    }
}
