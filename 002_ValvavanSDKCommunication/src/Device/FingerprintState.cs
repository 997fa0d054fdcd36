/*
 * Holds fingerprint result values; MatchScore defaults to -1 and Data to an empty array.
 */
namespace Valvavan.SDK.Communication.Device
{
    public class FingerprintState
    {
        public FingerprintStatus Status { get; set; }
        public sbyte Id { get; set; }
        public int MatchScore { get; set; } = -1;
        public byte[] Data { get; set; } = new byte[0];
    }
}
