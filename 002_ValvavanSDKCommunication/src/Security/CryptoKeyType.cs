namespace Valvavan.SDK.Communication.Security
{
    /// <summary>
    /// How AesCryptoHelper treats the key it is given: Password is stretched with PBKDF2 over a
    /// random salt kept with the data; the other kinds are AES keys used as they are.
    /// </summary>
    public enum CryptoKeyType
    {
        Password,
        Client,
        O365,
        AEAD,
    }
}
