namespace Valvavan.SDK.Communication.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Appends <paramref name="trailing"/> unless the string already ends with it.
        /// </summary>
        public static void EnsureTrailingChar(ref string value, string trailing)
        {
            if (!value.EndsWith(trailing))
                value += trailing;
        }
    }
}
