/*
 * Holds the storage keys the services share: the first-page type and the check value go in
 * preferences, while the PIN, the wrong-PIN counter and timestamp, and the encrypted master
 * password go in secure storage.
 */
namespace CyneZa.Core
{
    public class Defines
    {
        public static readonly string FIRST_PAGE_TYPE_KEY = "FirstViewModelType";
        internal static readonly string LOGIN_PIN_KEY = "PIN";
        internal static readonly string COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY = "COUNTER_FOR_INCORRECT_PIN_ENTRIES";
        internal static readonly string TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY = "TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY";
        internal static readonly string TEST_DATA_KEY = "S";
        internal static readonly string ENCRYPTED_PASSWORD_KEY = "SECRET_KEY";
    }
}
