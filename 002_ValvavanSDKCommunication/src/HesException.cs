namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// An error reported by the HES server, carrying the server's code and message.
    /// </summary>
    public class HesException : ValvavanException
    {
        public HesException(ValvavanErrorCode errorCode, string message)
            : base(errorCode, message)
        {
        }
    }
}
