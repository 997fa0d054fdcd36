using CyneZa.Models.Workstations;

namespace CyneZa.Models
{
    public class PCUnlockParams
    {
        public string UnlockingWorkstationId { get; }
        public string UnlockingDesktopName { get; }
        public WsBaseCredentialsModel WsCredentials { get; }

        /// <summary>
        /// True when a workstation connection id is present or the unlock arrived via BLE.
        /// Does NOT imply workstation-bound mode; see <see cref="NeedsWorkstationBinding"/>.
        /// </summary>
        public bool IsNewServerConnectionFlow => !string.IsNullOrEmpty(WorkstationConnectionId) || IsOnlyBleUnlock;

        /// <summary>
        /// True when a bind request must be sent before the proof.
        /// </summary>
        public bool NeedsWorkstationBinding { get; }

        public bool HasPassword
        {
            get
            {
                PasswordBasedWsCredentialsModel wSPasswordAuthenticationModel = WsCredentials as PasswordBasedWsCredentialsModel;
                return wSPasswordAuthenticationModel == null || wSPasswordAuthenticationModel.HasPassword;
            }
        }

        public string WorkstationConnectionId { get; }

        /// <summary>
        /// Server routing identifier for the unlock proof submit. Empty when not supplied.
        /// </summary>
        public string RoutingId { get; }

        /// <summary>
        /// True when this unlock arrived via BLE only.
        /// </summary>
        public bool IsOnlyBleUnlock { get; }

        public PCUnlockParams(
            string unlockingWorkstationId,
            string unlockingDesktopName,
            WsBaseCredentialsModel wsCredentials,
            bool isOnlyBleUnlock,
            string workstationConnectionId = null,
            string routingId = null,
            bool needsWorkstationBinding = false)
        {
            UnlockingWorkstationId = unlockingWorkstationId;
            UnlockingDesktopName = unlockingDesktopName;
            WsCredentials = wsCredentials;
            WorkstationConnectionId = workstationConnectionId;
            RoutingId = routingId ?? string.Empty;
            IsOnlyBleUnlock = isOnlyBleUnlock;
            NeedsWorkstationBinding = needsWorkstationBinding;
        }
    }
}
