/*
 * Workstation description sent to the server. The copying constructor takes the id, names, app and
 * OS details and MAC from a WorkstationInfo. It always sets IP to an empty string and Users to an
 * empty array, and leaves Certificate null and the obsolete alarm flag false. The parameterless
 * constructor leaves every property at its default.
 */
using Valvavan.SDK.Communication.Workstation;
using System;
using System.Runtime.CompilerServices;

namespace Valvavan.SDK.Communication.HES.DTO
{
    public class WorkstationInfoDTO
    {
        public WorkstationInfoDTO()
        {
        }

        public WorkstationInfoDTO(WorkstationInfo workstationInfo)
        {
            Id = workstationInfo.Id;
            MachineName = workstationInfo.MachineName;
            Domain = workstationInfo.Domain;
            AppVersion = workstationInfo.AppVersion;
            OsName = workstationInfo.OsName;
            OsVersion = workstationInfo.OsVersion;
            OsBuild = workstationInfo.OsBuild;
            // IP is not copied from WorkstationInfo; a caller that needs it must set it after
            // construction.
            IP = string.Empty;
            MAC = workstationInfo.MAC;
            // An empty array rather than null, so readers can enumerate Users without a null
            // check.
            Users = new string[0];
        }

        public string Id { get; set; }
        public string MachineName { get; set; }
        public string Domain { get; set; }
        public string AppVersion { get; set; }        
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public string OsBuild { get; set; }        
        public string IP { get; set; }
        public string MAC { get; set; }
        public string[] Users { get; set; }

        [Obsolete("Sending alarm state should be performed using seperate method UpdateAlarmState of WorkstationHub")]
        public bool IsAlarmTurnOn
        {
            get; set;
        }

        public string Certificate { get; set; }
    }
}
