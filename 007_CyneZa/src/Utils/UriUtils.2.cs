/*
 * Prepends the https scheme to a server name, with no validation or trimming.
 */
namespace CyneZa.Utils
{
    internal static class UriUtils
    {
        public static string GetUrlFromServerName(string serverName)
        {
            return $"https://{serverName}";
        }
    }
}
