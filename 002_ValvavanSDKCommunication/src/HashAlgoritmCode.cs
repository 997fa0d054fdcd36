/*
 * Sha1 is 0, so a default HashAlgoritmCode means Sha1.
 */
namespace Valvavan.SDK.Communication
{
    public enum HashAlgoritmCode
    {
        Sha1 = 0, 
        Sha256 = 1,
        Sha512 = 2,
    }
}
