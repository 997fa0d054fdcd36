/*
 * Shows one OTP entry with its current code and a countdown to the next code. The timer is passed
 * in, and each Elapsed tick decrements EndTime. When EndTime reaches zero its setter regenerates
 * the code on a background task and restarts the countdown at the entry's Period. ShowCode runs
 * after construction and after Update, aligning the countdown with the clock and generating a
 * fresh code. Dispose only unsubscribes from the timer and does not stop or dispose it.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;


namespace CyneZa.ViewModels.OtpViewModels;

/// <summary>
/// OTP entry model for view layer
/// </summary>
public class OtpViewModel : ViewModelBase, IDisposable
{
    readonly IOtpEntriesService _otpEntriesService;
    readonly IDiagnosticService _diagnosticService;
    readonly ILogger _logger;
    /// <summary>
    /// Owned by the caller, and several view models may share it.
    /// </summary>
    readonly System.Timers.Timer _timer;
    OtpEntryModel _otpEntry;

    string _otpCode;
    int _endTime;

    public string Id { get; }
    public string Issuer { get; private set; }
    public string AccountName { get; private set; }
    public int Period { get; private set; }


    /**************************************************************************/
    /* Properties                                                             */
    /**************************************************************************/
    public string OtpCode
    {
        get => _otpCode;
        set => SetProperty(ref _otpCode, value);
    }
    public int EndTime
    {
        get => _endTime;
        set
        {
            SetProperty(ref _endTime, value);
            if (_endTime == 0)
            {
                System.Threading.Tasks.Task.Run(() => GenerateCode());
                // The assignment re-enters this setter, so it relies on Period being positive.
                // CalculateEndTime also divides by Period.
                EndTime = _otpEntry.Period;
            }

        }
    }



    public OtpViewModel(OtpEntryModel otpEntry, System.Timers.Timer timer, IOtpEntriesService otpEntriesService, IDiagnosticService diagnosticService, ILogger logger)
    {
        _otpEntriesService = otpEntriesService;
        _diagnosticService = diagnosticService;
        _logger = logger;
        _otpEntry = otpEntry;

        _timer = timer;

        Id = otpEntry.Id;
        Period = otpEntry.Period;

        Issuer = otpEntry.Issuer;
        // Without an issuer, the account name is shown in the Issuer slot and AccountName stays
        // null.
        if (string.IsNullOrEmpty(Issuer))
        {
            Issuer = otpEntry.AccountName;
        }
        else
        {
            AccountName = otpEntry.AccountName;
        }

        // Subscribing before ShowCode means ticks may arrive before the first EndTime is
        // calculated.
        _timer.Elapsed += OneSecondTimer_Elapsed;
        System.Threading.Tasks.Task.Run(() => ShowCode());
    }

    /// <summary>
    /// Show generated code and calculate end time
    /// </summary>
    public void ShowCode()
    {
        CalculateEndTime();
        GenerateCode();
    }

    void OneSecondTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        EndTime--;
    }

    /// <summary>
    /// Update information about otp entry
    /// </summary>
    public void Update(OtpEntryModel newOtpEntry)
    {
        _logger.LogInformation("[{0}] Updating info about OTP entry", _otpEntry.Id);
        // Replacing the entry lets later code generation and countdown resets use the new Period
        // and data.
        _otpEntry = newOtpEntry; // issuer and account can change

        if (!string.IsNullOrEmpty(_otpEntry.Issuer))
        {
            Issuer = _otpEntry.Issuer;
            AccountName = _otpEntry.AccountName;
            // Issuer and AccountName have plain setters without notification, so the changes are
            // raised here by hand.
            RaisePropertyChanged(nameof(AccountName));
            RaisePropertyChanged(nameof(Issuer));
        }
        else
        {
            Issuer = _otpEntry.AccountName;
            // Unlike the constructor, the unused account name becomes empty here rather than null.
            AccountName = string.Empty;
            RaisePropertyChanged(nameof(AccountName));
            RaisePropertyChanged(nameof(Issuer));
        }

        System.Threading.Tasks.Task.Run(() => ShowCode());
    }

    void CalculateEndTime()
    {
        // Calculation of end time using minutes, seconds and milliseconds
        var dt = DateTime.UtcNow;
        // The count restarts every hour, so the remainder lines up with whole periods only when
        // Period divides 3600. For example, at 12:07:45 UTC with Period 30, totalSeconds is 465.
        int totalSeconds = dt.Minute * 60 + dt.Second;  // Full seconds 
        totalSeconds += dt.Millisecond / 1000; // Fractional seconds
        // Continuing the example, 465 % 30 is 15, so EndTime becomes 30 - 15 = 15 seconds until
        // the next code.
        EndTime = _otpEntry.Period - (totalSeconds % _otpEntry.Period);
        _logger.LogInformation("[{0}] Calculated EndTime {1}", _otpEntry.Id, EndTime);
    }

    void GenerateCode()
    {
        try
        {
            // Generation is left to the service. If it fails, the error is logged and reported,
            // and the previous code stays on screen.
            OtpCode = _otpEntriesService.GetOtpCode(_otpEntry);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "Error when code is generated");
            _diagnosticService.TrackError(ex);
        }
    }

    public void Dispose()
    {
        // Stops this view model from receiving ticks, so EndTime no longer changes and no new
        // codes are generated for it.
        _timer.Elapsed -= OneSecondTimer_Elapsed;
    }
}
