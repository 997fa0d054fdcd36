/*
 * Lowercase names make ToString return alpha, beta or release; their values are 0 to 2.
 */
namespace Valvavan.SDK.Communication
{
    public enum UpdateChannel
    {
        alpha,
        beta,
        release,
    }
}
