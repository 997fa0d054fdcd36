/*
 * Backs the manual OTP entry form. The secret, account name and period setters validate as their
 * values change, each validator writes a localized error text, and CanAdd is true only while all
 * three error texts are empty. AddOtpEntry validates again, builds OtpParameters from the trimmed
 * inputs, the chosen algorithm and the digit count, creates the entry, returns to the root page
 * and shows a toast. It then reports the new total of accounts to diagnostics; any failure is
 * logged and tracked instead of thrown.
 */
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using OtpNet;
using System;
using System.Runtime;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace CyneZa.ViewModels;

public class AddOtpManuallyViewModel : ViewModelBase
{
    /// <summary>
    /// Period used when advanced options are off, and the initial text of Seconds.
    /// </summary>
    private const int DEFAULT_SECONDS = 30;

    private readonly IOtpEntriesService _otpEntriesService;
    private readonly IToastsManager _toastsManager;
    private readonly INavigationService _navigationService;
    private readonly IDiagnosticService _diagnosticService;
    private readonly ILogger<AddOtpManuallyViewModel> _log;

    private string _seconds = DEFAULT_SECONDS.ToString();
    private string _secret;
    private string _accountName;
    private bool _isAdvancedEnabled;
    private string _secondsErrorText;
    private string _accountNameErrorText;
    private string _secretErrorText;

    #region Properties

    public string Secret
    {
        get => _secret;
        set
        {
            SetProperty(ref _secret, value);
            // Setting the whitespace-free value re-enters this setter, so _secret ends up stripped
            // before validation; for example "JBSW Y3DP" is stored as "JBSWY3DP". A null value
            // skips validation.
            if (_secret != null)
            {
                //Remove any white spaces
                if(Regex.IsMatch(value, @"\s"))
                    Secret = Regex.Replace(value, @"\s", "");

                ValidateSecret();
            }
        }
    }
    public string AccountName
    {
        get => _accountName;
        set
        {
            SetProperty(ref _accountName, value);
            if (_accountName != null)
            {
                ValidateAccountName();
            }
        }
    }
    public bool IsAdvancedEnabled
    {
        get => _isAdvancedEnabled;
        set => SetProperty(ref _isAdvancedEnabled, value);
    }
    public string Seconds
    {
        get => _seconds;
        set
        {
            SetProperty(ref _seconds, value);
            // Unlike the other setters, validation runs even for null, which ValidateSeconds
            // reports as empty.
            ValidateSeconds();
        }
    }

    public int Digits { get; set; }
    public OtpHashMode Algorithm { get; set; }

    public string SecondsErrorText
    {
        get => _secondsErrorText;
        set
        {
            SetProperty(ref _secondsErrorText, value);
            // Each error-text change notifies CanAdd, whose value is computed from all three
            // texts.
            RaisePropertyChanged(nameof(CanAdd));
        }
    }
    public string AccountNameErrorText
    {
        get => _accountNameErrorText;
        set
        {
            SetProperty(ref _accountNameErrorText, value);
            RaisePropertyChanged(nameof(CanAdd));
        }
    }
    public string SecretErrorText
    {
        get => _secretErrorText;
        set
        {
            SetProperty(ref _secretErrorText, value);
            RaisePropertyChanged(nameof(CanAdd));
        }
    }

    public bool CanAdd => CanExecute();

    public ICommand AddCommand { get; }

    #endregion

    public AddOtpManuallyViewModel(IOtpEntriesService otpEntriesService,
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

    private bool CanExecute()
    {
        // Error texts are empty after a passing check and null before any check, and both count as
        // valid, so CanAdd starts out true.
        return string.IsNullOrEmpty(SecretErrorText) && string.IsNullOrEmpty(AccountNameErrorText) && string.IsNullOrEmpty(SecondsErrorText);
    }

    private async void AddOtpEntry(object obj)
    {
        // All validators run before the check so every field gets its error text at once; Seconds
        // is checked only with advanced options on, since otherwise the default period is used.
        bool isValidAccountName = ValidateAccountName();
        bool isValidSecret = ValidateSecret();
        bool isValidSeconds = true;
        if (IsAdvancedEnabled)
        {
            isValidSeconds = ValidateSeconds();
        }

        if (!isValidAccountName || !isValidSecret || !isValidSeconds)
        {
            // Invalid input gives a 200 ms vibration and nothing is saved.
            Vibration.Vibrate(200);
            return;
        }

        try
        {
            var parameters = new OtpParameters()
            {
                Secret = Secret.Trim(),
                AccountName = AccountName.Trim(),
            };

            if (IsAdvancedEnabled)
            {
                // Seconds has already passed ValidateSeconds here, so the parse succeeds with a
                // value of at least 15.
                _ = int.TryParse(Seconds, out int seconds);
                parameters.Period = seconds;
            }
            else
            {
                parameters.Period = DEFAULT_SECONDS;
            }

            parameters.HashAlgorithm = Algorithm;
            parameters.Digits = (byte)Digits;

            await _otpEntriesService.Create(parameters);
            // Navigation and the success toast follow creation, so both are skipped when Create
            // throws.
            await _navigationService.NavigateToRootPage();
            _toastsManager.ShowSuccessToast(LocalizedResources.Instance["Toast.Success.Added"], 3000);

            //Collect data for Diagnostics
            var OTPAccounts = await _otpEntriesService.GetAll();
            // The account list is read after Create has completed, and its count is sent as the
            // CountOfOTPAccounts property.
            _diagnosticService.TrackEvent("OTPCodeAddedManually", new Dictionary<string, string>()
                {
                    { "CountOfOTPAccounts", OTPAccounts.Count().ToString() }
                });
        }
        catch (Exception ex)
        {
            _log.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }
    }

    /// <summary>
    /// Examples: "" or spaces give the Empty error, "abc" gives NotNumber, "10" gives LessThan15,
    /// and "30" clears the error. No upper limit is checked.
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
        if (string.IsNullOrWhiteSpace(_accountName))
        {
            AccountNameErrorText = LocalizedResources.Instance["Otp.Error.Empty"];
            return false;
        }

        AccountNameErrorText = "";
        return true;
    }

    /// <summary>
    /// The secret must decode as Base32 with OtpNet to a non-empty byte array; an ArgumentException
    /// from decoding, or an empty result, sets the NotCompatible error.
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
            byte[] secretBytes = OtpNet.Base32Encoding.ToBytes(_secret);

            //In case of unexpected exception via _base32Encoding.ToBytes()
            if (secretBytes.Length == 0)
                throw new ArgumentException();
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
