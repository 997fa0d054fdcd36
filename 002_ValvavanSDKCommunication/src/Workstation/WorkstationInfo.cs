namespace Valvavan.SDK.Communication.Workstation
{
    /// <summary>
    /// What the workstation reports about itself when it registers with the server.
    /// </summary>
    public class WorkstationInfo
    {
        public string Id { get; set; }
        public string MachineName { get; set; }
        public string Domain { get; set; }
        public string AppVersion { get; set; }
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public string OsBuild { get; set; }
        public string MAC { get; set; }
    }
}
