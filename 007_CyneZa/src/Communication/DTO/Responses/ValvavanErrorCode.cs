/*
 * Collects snake_case error-code strings for server responses. The strings have to match the
 * server's spelling exactly, because a changed value would no longer equal the code the server
 * sends.
 */
namespace CyneZa.Communication.DTO.Responses
{
    public static class ValvavanErrorCode
    {
        public const string Unknown = "unknown";
        public const string RequestInvalid = "request_invalid";
        public const string CredentialsInvalid = "credentials_invalid";
        public const string MobileAttestationFailed = "mobile_attestation_failed";
        public const string WorkstationNotFound = "workstation_not_found";
        public const string WorkstationNotApproved = "workstation_not_approved";
        public const string RequestForbidden = "request_forbidden";
        public const string MobileNotFound = "mobile_not_found";
        public const string LicenseLimitExceeded = "license_limit_exceeded";
    }
}
