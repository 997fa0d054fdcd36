namespace CyneZa.Utils
{
    internal static class UriUtils
    {
        public static string? GetUrlFromServerName(string? serverName)
        {
            var url = "https://" + serverName;
            return url;
        }
    }
}
