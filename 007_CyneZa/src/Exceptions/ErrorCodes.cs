namespace CyneZa.Exceptions
{
    /// <summary>
    /// Server error codes (<see cref="ServerActionException.ErrorCode"/>) the app acts on.
    /// </summary>
    public static class ErrorCodes
    {
        public const string SignInFailedClientAttestationNotPassed = "mobile_attestation_failed";
        public const string SignInFailedClientNotFound = "mobile_not_found";
    }
}
