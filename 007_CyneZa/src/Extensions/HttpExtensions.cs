namespace CyneZa.Extensions
{
    static class HttpExtensions
    {
        /// <summary>
        /// Only status 200 counts as OK; other 2xx codes such as 201 or 204 return false.
        /// </summary>
        public static bool IsStatusOk(this HttpResponseMessage response)
        {
            return (int)response.StatusCode == 200;
        }
    }
}
