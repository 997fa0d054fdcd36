/*
 * Unknown is 0, so a default NtagModel value reads as Unknown.
 */
namespace CyneZa.Models.NFC;

public enum NtagModel
{
    Unknown = 0,
    NTAG213 = 1,
    NTAG215 = 2,
    NTAG216 = 3,
}
