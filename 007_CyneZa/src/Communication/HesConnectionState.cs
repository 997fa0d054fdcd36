namespace CyneZa.Communication
{
    public enum HesConnectionState
    {
        Disconnected,
        Connected,
        Closed,
        Error,
        NoInternetConnection,
        ServerTokenExpired
    }
}
