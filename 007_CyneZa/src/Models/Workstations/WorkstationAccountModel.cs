using CyneZa.Localization;
using CyneZa.ViewModels;

namespace CyneZa.Models.Workstations
{
    public class WorkstationAccountModel : ViewModelBase
    {
        private bool _isConnected;
        private bool _isAnyOperationInProgress;
        private bool _canLogon;
        private bool _disconnectWillLock;

        public string Id { get; set; } = string.Empty;
        public string WorkstationId { get; set; } = string.Empty;
        public string DesktopName { get; set; } = string.Empty;
        public List<WsBaseCredentialsModel> AssignedCredentials { get; set; } = new List<WsBaseCredentialsModel>();
        public DateTime CreatedDateTime { get; set; }

        public Guid? BleDeviceId { get; set; }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public bool IsAnyOperationInProgress
        {
            get => _isAnyOperationInProgress;
            set => SetProperty(ref _isAnyOperationInProgress, value);
        }

        public bool CanLogon
        {
            get => _canLogon;
            set => SetProperty(ref _canLogon, value);
        }

        public bool DisconnectWillLock
        {
            get => _disconnectWillLock;
            set
            {
                if (SetProperty(ref _disconnectWillLock, value))
                {
                    RaisePropertyChanged(nameof(DisconnectWillLockText));
                }
            }
        }

        public string DisconnectWillLockText
        {
            get
            {
                return string.Format(LocalizedResources.Instance["Label.WorkstationCard.DisconnectWillLock"], DesktopName);
            }
        }

        public bool IsMatchingForUnlock(string workstationId)
        {
            // Matching if either credentials or shared client data exists
            // that were paired to this workstation
            return WorkstationId == workstationId || AssignedCredentials.Any(c => c.IsSharedCredentials);
        }


        public List<WsBaseCredentialsModel> GetUnlockAccounts(string workstationId)
        {
            // If the workstationId is the same (local                           HID Client used)
            //      return matching and VSC credentials and credentials of assigned shared directory users
            // else
            //      return only shared credentials of either AzureAD or the domain of the target PC

            if (WorkstationId == workstationId)
            {
                // Return all assigned credentials and shared credentials for this workstation
                return AssignedCredentials;
            }
            else
            {
                // Return only shared credentials for this Workstation
                return AssignedCredentials
                    .Where(c => c.IsSharedCredentials).ToList();

            }
        }   
    }
}
