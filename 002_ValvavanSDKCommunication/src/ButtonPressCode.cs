/*
 * Counts one to nine equal their values, so Triple is 3. Long and SuperLong sit apart at 16 and
 * 17.
 */
namespace Valvavan.SDK.Communication
{
    public enum ButtonPressCode
    {
        None = 0,
        Single = 1,
        Double = 2,
        Triple = 3,
        Quad = 4,
        Penta = 5,
        Hexa = 6,
        Hepta = 7,
        Octa = 8,
        Multi = 9,
        Long = 16,
        SuperLong = 17,
    }
}
