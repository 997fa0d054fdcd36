using System;

namespace CyneZa.Models
{
    public class VscAuthCredentialsModel : WorkstationAccountBaseModel
    {
        uint _counter;

        public string VscName { get; set; }
        public string Domain { get; set; }
        public string FullDomain { get; set; }
        public DateTime LastLogonTime { get; set; }
        public bool HasOfflinePassword { get; set; }

        public override string DisplayLogin => UserName;

        public char OfflineId { get; set; }

        /// <summary>
        /// Current HOTP Counter. The password is seen as empty/invalid after the counter reaches a pre-set value    
        /// </summary>
        public uint Counter
        {
            get => _counter;
            set
            {
                // NumberOfLeftOfflinePasswords is computed from Counter, so its change is raised
                // too.
                SetProperty(ref _counter, value);
                RaisePropertyChanged(nameof(NumberOfLeftOfflinePasswords));
            }
        }
        public uint HotpMaxCounts { get; set; }

        /// <summary>
        /// The length of the HOTP code
        /// </summary>
        public byte OtpCodeLength { get; set; }

        /// <summary>
        /// For example, with HotpMaxCounts 10 and Counter 3, seven passwords are left.
        /// </summary>
        public uint NumberOfLeftOfflinePasswords => HotpMaxCounts - Counter;
        /// <summary>
        /// True once the counter reaches 3, or when no offline password is held.
        /// </summary>
        public bool IsOfflinePasswordUpdateNecessary => Counter >= 3 || !HasOfflinePassword;
    }
}
