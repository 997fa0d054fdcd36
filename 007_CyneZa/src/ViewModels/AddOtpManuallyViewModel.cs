/*
 * Backs a form for adding an OTP entry by hand: a secret, an account name, and an optional period
 * in seconds, plus digits and a hash algorithm. Each text setter validates its value at once and
 * sets a localized error text, and each error text setter raises CanAdd. CanAdd is true while all
 * three error texts are null or empty. AddOtpEntry validates again, checking seconds only when
 * advanced options are on, and vibrates and stops on failure. Otherwise it builds OtpParameters,
 * creates the entry, returns to the root page, shows a toast and tracks an event with the entry
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using OtpNet;

namespace CyneZa.ViewModels
{
    public class AddOtpManuallyViewModel : ViewModelBase
    {
        /// <summary>
        /// This is both the period used when advanced options are off and the initial Seconds text.
        /// </summary>
        private const int DEFAULT_SECONDS = 30;

        private readonly IOtpEntriesService _otpEntriesService;
        private readonly IToastsManager _toastsManager;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<AddOtpManuallyViewModel> _log;
        /// <summary>
        /// Seconds is held as text for the bound entry field and parsed in ValidateSeconds and
        /// AddOtpEntry.
        /// </summary>
        private string _seconds = DEFAULT_SECONDS.ToString();

        private string _secret;
        public string Secret
        {
            get
            {
                return _secret;
            }
            // Whitespace is removed by assigning Secret again, which re-enters this setter with
            // the cleaned value. For "AB CD", the inner call stores and validates "ABCD", and then
            // the outer call validates _secret, which is already "ABCD". A null value is stored
            // without validation, so clearing the field shows no error.
            set
            {
                SetProperty(ref _secret, value);
                if (_secret == null) { return; }
                if(Regex.IsMatch(value, "\\s"))
                {
                    Secret = Regex.Replace(value, "\\s", "");
                }
                ValidateSecret();
            }
        }

        private string _accountName;
        public string AccountName
        {
            get
            {
                return _accountName;
            }
            // A null value is stored without validation, so no error text appears until a real
            // value is set.
            set
            {
                SetProperty(ref _accountName, value);
                if (_accountName == null) { return; }
                ValidateAccountName();
            }
        }

        private bool _isAdvancedEnabled;
        public bool IsAdvancedEnabled
        {
            get
            {
                return _isAdvancedEnabled;
            }
            set
            {
                SetProperty(ref _isAdvancedEnabled, value);
            }
        }

        public string Seconds
        {
            get
            {
                return _seconds;
            }
            // Seconds is validated on every set, whatever IsAdvancedEnabled is.
            set
            {
                SetProperty(ref _seconds, value);
                ValidateSeconds();
            }
        }

        /// <summary>
        /// Digits is cast to byte when OtpParameters is built.
        /// </summary>
        public int Digits { get; set; }

        public OtpHashMode Algorithm { get; set; }

        private string _secondsErrorText;
        public string SecondsErrorText
        {
            get
            {
                return _secondsErrorText;
            }
            set
            {
                SetProperty(ref _secondsErrorText, value);
                RaisePropertyChanged(nameof(CanAdd));
            }
        }

        private string _accountNameErrorText;
        public string AccountNameErrorText
        {
            get
            {
                return _accountNameErrorText;
            }
            set
            {
                SetProperty(ref _accountNameErrorText, value);
                RaisePropertyChanged(nameof(CanAdd));
            }
        }

        private string _secretErrorText;
        public string SecretErrorText
        {
            get
            {
                return _secretErrorText;
            }
            set
            {
                SetProperty(ref _secretErrorText, value);
                RaisePropertyChanged(nameof(CanAdd));
            }
        }

        /// <summary>
        /// CanAdd has no backing field, so each error text setter raises its change notification.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                return CanExecute();
            }
        }

        public ICommand AddCommand { get; }

        public AddOtpManuallyViewModel(
            IOtpEntriesService otpEntriesService,
            IToastsManager toastsManager,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger<AddOtpManuallyViewModel> log)
        {
            _otpEntriesService = otpEntriesService;
            _toastsManager = toastsManager;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;
            AddCommand = new Command(AddOtpEntry);
        }

        /// <summary>
        /// Null or empty error texts count as valid; all three start null, so CanAdd is true before
        /// any input.
        /// </summary>
        private bool CanExecute()
        {
            return string.IsNullOrEmpty(SecretErrorText) &&
                string.IsNullOrEmpty(AccountNameErrorText) &&
                string.IsNullOrEmpty(SecondsErrorText);
        }

        /// <summary>
        /// All three validations run before the check, so every invalid field shows its error at
        /// once instead of stopping at the first.
        /// </summary>
        private async void AddOtpEntry(object obj)
        {
            bool isValidAccountName = ValidateAccountName();
            bool isValidSecret = ValidateSecret();
            bool isValidSeconds = true;
            if (IsAdvancedEnabled)
            {
                isValidSeconds = ValidateSeconds();
            }

            if (!isValidSeconds || !isValidAccountName || !isValidSecret)
            { 
                // A 200 ms vibration signals rejected input; nothing is saved.
                Vibration.Vibrate(200);
                return;
            }

            try
            {
                // Secret has no whitespace after its setter ran; Trim removes only surrounding
                // spaces from AccountName.
                var otpParameters = new OtpParameters
                {
                    Secret = Secret.Trim(),
                    AccountName = AccountName.Trim()
                };

                if (IsAdvancedEnabled)
                {
                    // When advanced options are on, ValidateSeconds has just confirmed that
                    // Seconds parses to an integer of at least 15.
                    int.TryParse(Seconds, out int seconds);
                    otpParameters.Period = seconds;
                }
                else
                {
                    otpParameters.Period = DEFAULT_SECONDS;
                }

                otpParameters.HashAlgorithm = Algorithm;
                otpParameters.Digits = (byte)Digits;

                await _otpEntriesService.Create(otpParameters);
                await _navigationService.NavigateToRootPage();
                _toastsManager.ShowSuccessToast(LocalizedResources.Instance["Toast.Success.Added"],
                                                3000);
                // Entries are read after Create returns, and their count is sent as the
                // CountOfOTPAccounts property.
                var otpEntries = await _otpEntriesService.GetAll();
                _diagnosticService.TrackEvent("OTPCodeAddedManually", 
                                              new Dictionary<string, string>
                                              { 
                                                  { "CountOfOTPAccounts", otpEntries.Count().ToString() } 
                                              });
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }

        /// <summary>
        /// Empty or whitespace gives Otp.Error.Empty, a non-integer gives Otp.Error.NotNumber, and
        /// a value below 15 gives Otp.Error.LessThan15. For example, "10" fails, "15" passes and
        /// "abc" fails. Only a passing value clears SecondsErrorText.
        /// </summary>
        private bool ValidateSeconds()
        {
            if (string.IsNullOrWhiteSpace(_seconds))
            {
                SecondsErrorText = LocalizedResources.Instance["Otp.Error.Empty"];
                return false;
            }

            if (int.TryParse(_seconds, out int seconds))
            {
                if (seconds < 15)
                {
                    SecondsErrorText = LocalizedResources.Instance["Otp.Error.LessThan15"];
                    return false;
                }
            }
            else
            {
                SecondsErrorText = LocalizedResources.Instance["Otp.Error.NotNumber"];
                return false;
            }

            SecondsErrorText = "";

            return true;
        }

        private bool ValidateAccountName()
        {
            // IsNullOrWhiteSpace rejects a name of spaces only, which would be empty after the
            // Trim in AddOtpEntry.
            if (string.IsNullOrWhiteSpace(_accountName))
            {
                AccountNameErrorText = LocalizedResources.Instance["Otp.Error.Empty"];
                return false;
            }
            AccountNameErrorText = "";

            return true;
        }

        /// <summary>
        /// Decodes the secret with OtpNet's Base32Encoding. An ArgumentException from decoding, or
        /// a decode that yields zero bytes, sets Otp.Error.NotCompatible; other exception types are
        /// not caught here.
        /// </summary>
        private bool ValidateSecret()
        {
            if (string.IsNullOrWhiteSpace(_secret))
            {
                SecretErrorText = LocalizedResources.Instance["Otp.Error.Empty"];
                return false;
            }

            try
            {
                byte[] ba = Base32Encoding.ToBytes(_secret);
                if (ba.Length == 0)
                {
                    throw new ArgumentException();
                }
            }
            catch (ArgumentException)
            {
                SecretErrorText = LocalizedResources.Instance["Otp.Error.NotCompatible"];
                return false;
            }
            SecretErrorText = "";

            return true;
        }
    }
}
