/*
 * Names the two possible first pages: PIN or biometric login.
 */
namespace CyneZa
{
    enum TypeOfFirstPage
    {
        PinLogin = 0,
        BiometricLogin = 1
    }
}
