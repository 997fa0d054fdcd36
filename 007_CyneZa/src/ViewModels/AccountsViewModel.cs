/*
 * Presents stored OTP entries as OtpViewModel items for the accounts list. On navigation the list
 * is rebuilt from the entries service; on return it is merged with the service's entries. One
 * auto-repeating one-second timer is handed to every item it creates. The timer is stopped when
 * the app sleeps and restarted on resume, after each item has re-shown its code. Collection
 * changes made while merging are posted to the main thread, and IsEmptyList is recomputed with
 * each change so the view can show an empty state. Commands open the scanner after a camera
 * permission check, open an entry's edit page, or show a copied toast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BarcodeScanning;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils;
using CyneZa.ViewModels.OtpViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.ViewModels
{
    public class AccountsViewModel : ViewModelBase
    {
        public ICommand ItemSelectedCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand OtpCopiedCommand { get; }

        private readonly IOtpEntriesService _otpEntriesService;
        private readonly INavigationService _navigationService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<WorkstationsViewModel> _log;
        /// <summary>
        /// The same instance is passed to every OtpViewModel created in UpdateOtpViewModels;
        /// OnAppResumed starts it and OnAppWentToSleep stops it.
        /// </summary>
        private readonly System.Timers.Timer _timer;
        private ObservableCollection<OtpViewModel> _otpViewModels;
        public ObservableCollection<OtpViewModel> OtpViewModels
        {
            get
            {
                return _otpViewModels;
            }
            // The new collection must not be null, because its Count is read to recompute
            // IsEmptyList.
            set
            {
                SetProperty(ref _otpViewModels, value);
                IsEmptyList = value.Count == 0;
            }
        }

        private bool _isEmptyList;

        public bool IsEmptyList
        {
            get
            {
                return _isEmptyList;
            }
            set
            {
                SetProperty(ref _isEmptyList, value);
            }
        }

        public AccountsViewModel(IOtpEntriesService otpEntriesService,
                                 IPhoneInfoService phoneInfoService,
                                 IPopUpsManager popUpsManager,
                                 INavigationService navigationService,
                                 IDiagnosticService diagnosticService,
                                 ILogger<WorkstationsViewModel> log)
        {
            _otpEntriesService = otpEntriesService;
            _phoneInfoService = phoneInfoService;
            _popUpsManager = popUpsManager;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            // The interval is 1000 ms, and with AutoReset true, Elapsed keeps firing every second
            // until Stop is called.
            _timer = new System.Timers.Timer(1000);
            _timer.AutoReset = true;

            AddCommand = new Command(
                async () =>
            {
                await Create();
            });

            // The command parameter is cast to OtpViewModel inside Task.Run, so a parameter of any
            // other type throws on the worker thread, not in the caller.
            ItemSelectedCommand = new Command(
                (object otpViewModel) =>
                {
                    Task.Run(() =>
                    {
                        OnItemSelected((OtpViewModel)otpViewModel);
                    });
                });

            OtpCopiedCommand = new Command(
                () =>
                {
                    Task.Run(OnOtpCopied);
                });

            OtpViewModels = new ObservableCollection<OtpViewModel>();

            // The sleep state drives the shared timer through AppStateContainer_IsOnSleepChanged.
            AppStateContainer.IsOnSleepChanged += AppStateContainer_IsOnSleepChanged;
        }

        /// <summary>
        /// Shows the copied toast and records an OTPCodeCopied event; it runs through Task.Run from
        /// OtpCopiedCommand, so any exception is only logged here.
        /// </summary>
        private async void OnOtpCopied()
        {
            try
            {
                bool isBonded = false;
                isBonded = true;

                if (isBonded)
                {
                    await _popUpsManager.ShowCopiedToast();
                }
                _diagnosticService.TrackEvent("OTPCodeCopied", null);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// The entry Id is the navigation parameter for the edit page.
        /// </summary>
        private async void OnItemSelected(OtpViewModel otpViewModel)
        {
            await _navigationService.NavigateToPage<EditOtpEntryPage>(otpViewModel.Id);
        }

        /// <summary>
        /// Opens the scanner only when AskForRequiredPermissionAsync returns true; otherwise a
        /// confirmation popup offers OnOpenSettings as its action. Failures are logged and tracked
        /// instead of propagating to the command.
        /// </summary>
        private async Task Create()
        {
            try
            {
                if (await Methods.AskForRequiredPermissionAsync())
                {
                    await _navigationService.NavigateToPage<OtpScannerPage>();
                }
                else
                {
                    await _popUpsManager.ShowConfirmationPopup(LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                                                               LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                                                               LocalizedResources.Instance["Button.Settings"],
                                                               OnOpenSettings);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while opening OTP scanner");
                _diagnosticService.TrackError(ex);
            }
        }

        /// <summary>
        /// Popups are closed before the system settings for this app are shown.
        /// </summary>
        private async Task OnOpenSettings()
        {
            try
            {
                await _popUpsManager.CloseAllPopups();
                AppInfo.Current.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                _log.LogError("Error when opening system settings: {exceptionMessage}", ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }

        private void AppStateContainer_IsOnSleepChanged(object sender, bool isOnSleep)
        {
            if (isOnSleep)
            {
                OnAppWentToSleep();
            }
            else
            {
                OnAppResumed();
            }
        }

        private void OnAppWentToSleep()
        {
            _timer.Stop();
        }

        /// <summary>
        /// ShowCode is called on every item before the timer restarts, so the first refresh after
        /// resume does not wait for a tick.
        /// </summary>
        private void OnAppResumed()
        {
            foreach (var otpViewModel in OtpViewModels)
            {
                otpViewModel.ShowCode();
            }

            _timer.Start();
        }

        /// <summary>
        /// Merges entries into the collection by Id. Unknown Ids become new items inserted at index
        /// 0, known Ids are updated in place, and items whose Id is missing from otpEntries are
        /// disposed and removed. Callers pass entries sorted oldest first, so the newest ends on
        /// top: A, B and C created in that order are inserted as A, then B at 0, then C at 0, which
        /// gives C, B, A.
        /// </summary>
        private void UpdateOtpViewModels(List<OtpEntryModel> otpEntries)
        {
            try
            {
                _timer.Reset();

                foreach (OtpEntryModel otpEntry in otpEntries)
                {
                    OtpViewModel otpViewModel = OtpViewModels.FirstOrDefault(viewModel => viewModel.Id == otpEntry.Id);

                    if (otpViewModel == null)
                    {
                        OtpViewModel newEntry = new OtpViewModel(
                            otpEntry,
                            _timer,
                            _otpEntriesService,
                            _diagnosticService,
                            _log);

                        // Inserts are queued on the main thread because the collection is bound to
                        // the UI; IsEmptyList is recomputed in the same callback.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            OtpViewModels.Insert(0, newEntry);
                            IsEmptyList = OtpViewModels.Count == 0;
                        });
                    }
                    else
                    {
                        otpViewModel.Update(otpEntry);
                    }
                }
                // ToList takes a snapshot, so this loop does not enumerate the collection that the
                // queued removals modify.
                foreach (var otpViewModel in OtpViewModels.ToList())
                {
                    if (!otpEntries.Any(o => o.Id == otpViewModel.Id))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            otpViewModel.Dispose();
                            OtpViewModels.Remove(otpViewModel);
                            IsEmptyList = OtpViewModels.Count == 0;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Full rebuild: existing items are disposed, a new empty collection sets IsEmptyList to
        /// true, and then the entries are loaded. A null result from GetAll is treated as an empty
        /// list.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            OtpViewModels.ToList().ForEach(viewModel => viewModel.Dispose());
            OtpViewModels = new ObservableCollection<OtpViewModel>();

            var otpEntries = await _otpEntriesService.GetAll()
                             ?? new List<OtpEntryModel>();

            UpdateOtpViewModels(otpEntries.OrderBy(o => o.CreationDateTime).ToList());
        }

        /// <summary>
        /// Unlike OnNavigatingTo, existing items are kept and only merged, so an entry that is
        /// still present keeps its OtpViewModel and receives Update.
        /// </summary>
        public override async Task OnReturnedTo()
        {
            var otpEntries = await _otpEntriesService.GetAll()
                             ?? new List<OtpEntryModel>();

            UpdateOtpViewModels(otpEntries.OrderBy(o => o.CreationDateTime).ToList());
        }
    }
}
