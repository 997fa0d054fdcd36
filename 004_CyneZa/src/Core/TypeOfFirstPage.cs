/*
 * Lists which login screen is shown first: PIN or biometric.
 */
namespace CyneZa.Core;

public enum TypeOfFirstPage
{
    PinLogin,
    BiometricLogin
}
