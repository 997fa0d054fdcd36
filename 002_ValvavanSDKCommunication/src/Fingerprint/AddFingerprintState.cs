/*
 * Three steps numbered 0 to 2: Begin, Next, Completed.
 */
namespace Valvavan.SDK.Communication.Fingerprint
{
    public enum AddFingerprintState
    {
        Begin,
        Next,
        Completed
    }
}
