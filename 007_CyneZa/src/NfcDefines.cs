namespace CyneZa;

static class NfcDefines
{
    public const byte CMD_READ = 0x30; // Read data from the NFC tag
    public const byte CMD_WRITE = 0xA2; // Write data to the NFC tag
    public const byte CMD_PWD_AUTH = 0x1B; // Authenticate with a password to the NFC tag
    public const byte CMD_GET_VERSION = 0x60; // Get the version of the NFC tag

    // NTAG memory pages (4 bytes per page)
    public const byte PAGE_CONFIG_START = 0xE3; // The page where the config data starts
    public const byte PAGE_ACCESS = 0xE4; // Access settings
    public const byte PAGE_PASSWORD = 0xE5; // The page where the password is stored
    public const byte PAGE_PACK = 0xE6; // The page where PACK is stored (2 bytes). These bytes are returned after successful authentication. We don't use it.
}
