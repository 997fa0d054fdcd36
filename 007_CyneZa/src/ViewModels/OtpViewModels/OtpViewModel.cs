/*
 * Shows one OTP entry: its issuer and account name, the current code, and the seconds left before
 * the code changes. A shared one-second timer counts EndTime down. When it reaches zero, a new
 * code is generated in the background and the countdown restarts at the entry's period. The
 * constructor and Update both align the countdown to the clock and generate a code on a background
 * task, and Dispose detaches from the timer.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace CyneZa.ViewModels.OtpViewModels;

public class OtpViewModel : ViewModelBase, IDisposable
{
    readonly IOtpEntriesService _otpEntriesService;
    readonly IDiagnosticService _diagnosticService;
    readonly ILogger _logger;

    readonly Timer _timer;

    OtpEntryModel _otpEntry;

    string _otpCode;
    int _endTime;

    public string Id { get; }
    public string Issuer { get; private set; }
    public string AccountName { get; private set; }
    public int Period { get; private set; }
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

            // Setting EndTime to the period from inside the setter restarts the countdown right
            // after the code regeneration is queued.
            if (_endTime == 0)
            {
                _ = Task.Run(() => GenerateCode());

                EndTime = _otpEntry.Period;
            }
        }
    }

    public OtpViewModel(OtpEntryModel otpEntry, Timer timer, IOtpEntriesService otpEntriesService, IDiagnosticService diagnosticService, ILogger logger)
    {
        _otpEntriesService = otpEntriesService;
        _diagnosticService = diagnosticService;
        _logger = logger;
        _otpEntry = otpEntry;
        _timer = timer;

        Id = otpEntry.Id;
        Period = otpEntry.Period;

        Issuer = otpEntry.Issuer;

        // Without an issuer, the account name is shown in the issuer slot and AccountName stays
        // unset.
        if (string.IsNullOrEmpty(Issuer))
        {
            Issuer = otpEntry.AccountName;
        }
        else
        {
            AccountName = otpEntry.AccountName;
        }



        // The timer comes from outside and is not started or stopped here; this instance only adds
        // its handler and, in Dispose, removes it.
        _timer.Elapsed += OneSecondTimer_Elapsed;

        _ = Task.Run(() => ShowCode());
    }

    public void ShowCode()
    {
        CalculateEndTime();
        GenerateCode();
    }

    void OneSecondTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        EndTime = EndTime - 1;
    }

    public void Update(OtpEntryModel newOtpEntry)
    {
        _logger.LogInformation("[{0}] Updating info about OTP entry", _otpEntry.Id);

        _otpEntry = newOtpEntry;

        if (!string.IsNullOrEmpty(_otpEntry.Issuer))
        {
            Issuer = _otpEntry.Issuer;
            AccountName = _otpEntry.AccountName;

            RaisePropertyChanged(nameof(AccountName));
            RaisePropertyChanged(nameof(Issuer));
        }
        else
        {
            Issuer = _otpEntry.AccountName;
            AccountName = string.Empty;


            RaisePropertyChanged(nameof(AccountName));
            RaisePropertyChanged(nameof(Issuer));
        }


        _ = Task.Run(() => ShowCode());
    }

    void CalculateEndTime()
    {
        DateTime currentTimestamp = DateTime.UtcNow;

        int currentTimestampSeconds = currentTimestamp.Minute * 60 + currentTimestamp.Second;
        currentTimestampSeconds = currentTimestampSeconds + (currentTimestamp.Millisecond / 1000);

        // Example: at 12:34:50 UTC with a 30 s period, 34*60+50 = 2090 seconds and 2090 % 30 = 20,
        // so EndTime = 10.
        EndTime = _otpEntry.Period - currentTimestampSeconds % _otpEntry.Period;

        _logger.LogInformation("[{0}] Calculated EndTime {1}", _otpEntry.Id, EndTime);
    }

    void GenerateCode()
    {
        try
        {
            // Failures are logged and tracked, and the previous code stays on screen.
            OtpCode = _otpEntriesService.GetOtpCode(_otpEntry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when code is generated");
            _diagnosticService.TrackError(ex);
        }
    }

    public void Dispose()
    {
        _timer.Elapsed -= OneSecondTimer_Elapsed;
    }
}
