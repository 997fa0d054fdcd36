/*
 * An internal enum of the two ways a user logs in: PIN or biometric.
 */
namespace CyneZa;

enum UserAuthenticationType
{
    PinLogin = 0,
    BiometricLogin = 1,
}
