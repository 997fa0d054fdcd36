namespace CyneZa.Models.Workstations
{
    public class VscWsCredentialsModel : WsBaseCredentialsModel
    {
        public string VscName { get; set; }
        public string Domain { get; set; }

        public string FullDomain { get; set; }

        // When a user unlocks the workstation, UserName is shown in the message line
        // In case of Microsoft Account it will be UPN (user principal name)
        public override string DisplayLogin => UserName;

        public DateTime LastLogonTime { get; set; }

        public bool HasOfflinePassword { get; set; } // Valvavan Client allows to create offline credentials

        public char OfflineId { get; set; } // An id of an offline password to differentiate untouched credentials

        uint _counter;
        public uint Counter
        {
            get => _counter;
            set
            {
                SetProperty(ref _counter, value);
                RaisePropertyChanged(nameof(NumberOfLeftOfflinePasswords));
            }
        }

        public uint HotpMaxCounts { get; set; }

        public byte OtpCodeLength { get; set; }

        public uint NumberOfLeftOfflinePasswords { get => HotpMaxCounts - Counter; }

        public bool IsOfflinePasswordUpdateNecessary => Counter >= 3 || !HasOfflinePassword; // Update the password if this is the second to last password, or if we don't have a password yet
    }
}
