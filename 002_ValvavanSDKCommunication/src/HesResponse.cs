namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// The server's answer: a code (Ok on success) and a message.
    /// </summary>
    public class HesResponse
    {
        public ValvavanErrorCode Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The server's answer with a payload.
    /// </summary>
    public class HesResponse<T> : HesResponse
    {
        public T Data { get; set; }
    }
}
