/*
 * Describes one workstation event for the server: what happened, its severity, a note, and the
 * workstation, sessions, device and account it concerns. The constructor sets Version to
 * CurrentVersion, so each new instance reports that layout unless a caller overwrites it.
 */
using System;

namespace Valvavan.SDK.Communication.HES.DTO
{
    public class WorkstationEventDTO
    {
        public const string CurrentVersion = "1.1.0.0";

        public WorkstationEventDTO()
        {
            Version = CurrentVersion;
        }

        public string Version { get; set; }

        public string Id { get; set; }

        public DateTime Date { get; set; }

        public DateTimeOffset TimeZone { get; set; }

        public WorkstationEventType EventId { get; set; }

        public WorkstationEventSeverity SeverityId { get; set; }

        public string Note { get; set; }

        public string WorkstationId { get; set; }

        public string UserSession { get; set; }

        public string WorkstationSessionId { get; set; }

        public string DeviceId { get; set; }
        
        public string AccountName { get; set; }
        
        public string AccountLogin { get; set; }
    }
}
