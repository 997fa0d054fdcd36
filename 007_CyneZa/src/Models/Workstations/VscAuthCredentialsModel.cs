/*
 * Holds the credentials for a VSC workstation login together with HOTP offline-password
 * bookkeeping, in which Counter drives both the count of remaining passwords and the decision to
 * refresh them.
 */
using System;

namespace CyneZa.Models.Workstations
{
    [Obsolete("This model is deprecated and will be removed in future versions. User VscWsCredentialsModel instead.")]
    public class VscAuthCredentialsModel: WorkstationAccountBaseModel
    {
        private uint _counter;
        public string VscName { get; set; }

        public string Domain { get; set; }

        public string FullDomain { get; set; }

        public DateTime LastLogonTime { get; set; }

        public bool HasOfflinePassword { get; set; }

        public override string DisplayLogin => UserName;

        public char OfflineId { get; set; }

        public uint Counter
        { 
            get { return _counter; }
            // The setter also raises a change notification for NumberOfLeftOfflinePasswords,
            // because that value is computed from Counter and has no setter of its own.
            set 
            { 
                SetProperty(ref _counter, value); 
                RaisePropertyChanged(nameof(NumberOfLeftOfflinePasswords));
            }
        }

        public uint HotpMaxCounts { get; set; }

        public byte OtpCodeLength { get; set; }

        /// <summary>
        /// This is unsigned arithmetic: with HotpMaxCounts 10 and Counter 3, the result is 7.
        /// </summary>
        public uint NumberOfLeftOfflinePasswords => HotpMaxCounts - Counter;

        /// <summary>
        /// An update is needed once Counter reaches 3, or whenever no offline password is held.
        /// </summary>
        public bool IsOfflinePasswordUpdateNecessary => Counter >= 3 || !HasOfflinePassword;
    }
}
