namespace CyneZa;

/// <summary>
/// Keys of the app's settings, preferences and secure storage entries. The PIN, counter, timestamp,
/// test-data and encrypted-password keys are the ones CyneZa.Core.Defines uses for the same entries.
/// </summary>
public static class Defines
{
    public const string APP_BACKGROUND_TIMESTAMP_KEY = "APP_BACKGROUND_TIMESTAMP";
    public const string BIOMETRIC_TURNED_OFF_AT_MIGRATION = "BIOMETRIC_TURNED_OFF_AT_MIGRATION";
    public const string BLE_ONLY_PC_UNLOCK = "BLE_ONLY_PC_UNLOCK";
    public const string BLUETOOTH_OS_PROMPT_SHOWN = "valvavan.bluetooth_os_prompt_shown";
    public const string COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY = "COUNTER_FOR_INCORRECT_PIN_ENTRIES";
    public const string DOMAIN_USER_ID_KEY = "DOMAIN_USER_ID";
    public const string EFFECTIVE_SESSION_LIFETIME_KEY = "EFFECTIVE_SESSION_LIFETIME";
    public const string ENCRYPTED_PASSWORD_KEY = "SECRET_KEY";
    public const string HOME_TAB = "HOME_TAB";
    public const string IS_AUTHENTICATION_PENDING = "IS_AUTHENTICATION_PENDING";
    public const string IS_MIGRATED_TO_DATABASE = "IS_MIGRATED_TO_DATABASE";
    public const string IS_REGISTERED = "IS_REGISTERED";
    public const string IS_TEMPORARY_PIN_MODE = "IS_TEMPORARY_PIN_MODE";
    public const string JWT_TOKEN_KEY = "JWT_TOKEN";
    public const string KEEP_AWAKE_WHILE_LINKED = "KEEP_AWAKE_WHILE_LINKED";
    public const string LAST_REPORTED_PROCESS_EXIT_TIME = "LAST_REPORTED_PROCESS_EXIT_TIME";
    public const string LOGIN_PIN_KEY = "PIN";
    public const string MANAGE_SSO_ACCOUNTS_ENABLED_KEY = "MANAGE_SSO_ACCOUNTS_ENABLED";
    public const string OTP_SECRET_KEY = "OTP_SECRET";
    public const string PHONE_INFO_CACHE = "PHONE_INFO_CACHE";
    public const string RECOMMENDED_UPDATE_POSTPONED_UNTIL_UTC = "RECOMMENDED_UPDATE_POSTPONED_UNTIL_UTC";
    public const string SELECTED_CULTURE_KEY = "SELECTED_CULTURE";
    public const string SERVER_ADDRESS_KEY = "SERVER_ADDRESS";
    public const string SW_VAULT_ID_KEY = "SW_VAULT_ID";
    public const string TEST_DATA_KEY = "S";
    public const string TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY = "TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY";
    public const string USER_AUTHENTICATION_TYPE_KEY = "USER_AUTHENTICATION_TYPE";
    public const string USER_NAME_KEY = "USER_NAME";
}
