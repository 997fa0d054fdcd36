/*
 * Presents and dismisses popups and toasts through the Mopups popup stack, running stack changes
 * on the main thread via MainThread. Removals go through RemoveIfPresentAsync, which records each
 * in-flight removal in a dictionary keyed by page, so repeated close requests for one page share a
 * single task and IsLeaving can spot a page on its way out. Toasts are pushed, kept for a delay,
 * then all toasts of that kind are closed only when a shared counter shows no overlapping call.
 * Richer popups get their view model either built here or resolved from the service provider, and
 * ShowPopup calls OnNavigatingTo before the push and OnNavigatedTo after it.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.HES.Client;
using Valvavan.SDK.Communication.Log;
using CyneZa.Controls;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Popups;
using CyneZa.Popups.ConfirmationPopup;
using CyneZa.Popups.ListOfAccounts;
using CyneZa.Popups.OfflinePasswordPopup;
using CyneZa.Popups.SetPasswordPopup;
using CyneZa.Popups.SharedAccountSelectionPopup;
using CyneZa.Popups.ToastsViews;
using CyneZa.Utils;
using CyneZa.ViewModels;
using CyneZa.Workstation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mopups.Pages;
using Mopups.Services;


namespace CyneZa.Modules
{
    public class PopUpsManager : IPopUpsManager
    {
        /// <summary>
        /// Maps a popup being removed to its removal task. An entry exists only while that task is
        /// unfinished, because RemoveAndReportAsync deletes it in its finally block and
        /// RemoveIfPresentAsync never stores a task that has already completed.
        /// </summary>
        readonly Dictionary<PopupPage, Task> _removals = new();
        readonly INavigationService _navigationService;
        /// <summary>
        /// Used to resolve popup pages and the shared account selection view model; GetService
        /// returns null for an unregistered type, and callers check for that.
        /// </summary>
        readonly IServiceProvider _services;
        readonly IDiagnosticService _diagnosticService;
        readonly ILogger<PopUpsManager> _logger;

        public PopUpsManager(INavigationService navigationService, IServiceProvider services,
                             IDiagnosticService diagnosticService, ILogger<PopUpsManager> logger)
        {
            _navigationService = navigationService;
            _services = services;
            _diagnosticService = diagnosticService;
            _logger = logger;
        }

        /// <summary>
        /// Returns the pending task when the popup is already leaving, so a second close awaits the
        /// same removal instead of removing twice. Returns a completed task when the popup is no
        /// longer on the stack.
        /// </summary>
        private Task RemoveIfPresentAsync(PopupPage popup)
        {
            if (_removals.TryGetValue(popup, out var inFlight))
                return inFlight;
            if (!MopupService.Instance.PopupStack.Contains(popup))
                return Task.CompletedTask;

            var task = RemoveAndReportAsync(popup);
            // A task that finished synchronously has already run its finally block, so storing it
            // would leave a stale entry that makes IsLeaving report true for that page from then
            // on.
            if (!task.IsCompleted)
                _removals[popup] = task;
            return task;
        }

        /// <summary>
        /// Failures are logged and tracked, not rethrown, so anyone awaiting the removal sees it
        /// complete. The finally block clears the dictionary entry on both paths.
        /// </summary>
        private async Task RemoveAndReportAsync(PopupPage popup)
        {
            try
            {
                await MopupService.Instance.RemovePageAsync(popup, animate: true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when removing popup {Popup}", popup.GetType().Name);
                _diagnosticService.TrackError(ex);
            }
            finally
            {
                _removals.Remove(popup);
            }
        }

        /// <summary>
        /// ShowLoadingPopup uses this to ignore a loading popup that is still animating out.
        /// </summary>
        bool IsLeaving(PopupPage popup) => _removals.ContainsKey(popup);

        /// <summary>
        /// Pops the whole stack in one call and does not go through the removal dictionary. Being
        /// static, it needs no manager instance.
        /// </summary>
        internal static async Task CloseAll()
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(() => MopupService.Instance.PopAllAsync());
             }
            catch (Exception ex)
            {
            }
        }

        public async Task CloseAllPopups()
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Remove all popups except ErrorToast
                    var allPopups = MopupService.Instance.PopupStack
                                                 .Where(p => p is not ErrorToast)
                                                 .Reverse()   // remove from last to first
                                                 .ToList();
                    // ErrorToast pages are kept so error messages outlive a bulk close. For a
                    // stack [A, B, C], the reversed snapshot removes C, then B, then A, awaiting
                    // each before the next.
                    foreach (var popup in allPopups)
                        await RemoveIfPresentAsync(popup);
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resolves OfflinePasswordPopup from the service provider and hands the credentials model
        /// to its view model's OnNavigatingTo.
        /// </summary>
        public async Task ShowOfflinePasswordPopup(VscWsCredentialsModel vscAuthCredentialsModel)
        {
            await ShowPopup<OfflinePasswordPopup>(vscAuthCredentialsModel);
        }

        /// <summary>
        /// Number of ShowCopiedToast calls currently between their increment and their decrement.
        /// </summary>
        int countOfCopiedToasts = 0;
        public async Task ShowCopiedToast()
        {
            try
            {
                // The increment comes before the push, so a call still waiting out its delay will
                // see a later call's increment.
                Interlocked.Increment(ref countOfCopiedToasts);
                var copiedToast = new CopiedToast();

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await MopupService.Instance.PushAsync(copiedToast);
                });

                await Task.Delay(1000);

                // Only a call that finds itself the sole pending copied toast removes the copied
                // toasts. With two overlapping calls, the first sees 2 here and skips removal, and
                // the second sees 1.
                if (countOfCopiedToasts == 1)
                {
                    try
                    {
                        await ClosePopups<CopiedToast>();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                // Decrementing in finally keeps the counter balanced even when the push throws, so
                // later calls can still see 1 and close their toasts.
                Interlocked.Decrement(ref countOfCopiedToasts);
            }
        }

        int countOfSuccessToasts = 0;
        public async Task ShowSuccessToast(string text, int displayDuration)
        {
            try
            {
                Interlocked.Increment(ref countOfSuccessToasts);
                var successToast = new SuccessToast(text);

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await MopupService.Instance.PushAsync(successToast);
                });

                await Task.Delay(displayDuration);

                // Same counting scheme as the copied toast. With displayDuration 3000 and a second
                // call 1000 ms later, the first call wakes at 3000, sees 2 and skips. The second
                // wakes at 4000, sees 1 and closes both toasts, because ClosePopups removes every
                // SuccessToast.
                if (countOfSuccessToasts == 1)
                {
                    try
                    {
                        await ClosePopups<SuccessToast>();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref countOfSuccessToasts);
            }
        }

        int countOfInfoToasts = 0;
        public async Task ShowInfoToast(string text, int displayDuration)
        {
            try
            {
                // Same counting scheme as the other toasts, but with its own counter, so
                // overlapping success or copied toasts do not affect when info toasts close.
                Interlocked.Increment(ref countOfInfoToasts);
                var infoToast = new InfoToast(text);

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await MopupService.Instance.PushAsync(infoToast);
                });

                await Task.Delay(displayDuration);

                if (countOfInfoToasts == 1)
                {
                    try
                    {
                        await ClosePopups<InfoToast>();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref countOfInfoToasts);
            }
        }

        /// <summary>
        /// Error toasts are not counted. After its own delay each call closes every ErrorToast
        /// whose Title equals its title. Two calls with title "X" at 0 and 1000 ms and a duration
        /// of 3000 both close at 3000 ms when the first call wakes.
        /// </summary>
        public async Task ShowErrorToast(string title, string description, bool canBeClosed, int displayDuration)
        {
            var errorToast = new ErrorToast(title, description, canBeClosed);

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    await MopupService.Instance.PushAsync(errorToast);
                }
                catch (Exception ex)
                {
                    // A failed push is only logged, and the method still waits and then runs the
                    // closing step.
                    _logger.LogError(ex, "Exception when showing error toast: {Title}", title);
                }
            });

            await Task.Delay(displayDuration);

            try
            {
                // The title filter leaves error toasts with other titles on screen.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Close presented error toasts
                    var toasts = MopupService.Instance.PopupStack
                                             .OfType<ErrorToast>()
                                             .Where(et => et.Title == title)
                                             .ToList();
                    foreach (var et in toasts)
                        await RemoveIfPresentAsync(et);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when closing error toast: {Title}", title);
            }
        }

        /// <summary>
        /// Shows a platform-native dialog instead of a Mopups page, so the popup stack and the
        /// removal dictionary are not involved; onConfirmedAction goes to the helper as the confirm
        /// callback.
        /// </summary>
        public async Task ShowNativeWarningConfirmationPopup(string title, string message, string confirmButtonText, string cancelButtonText, Action onConfirmedAction)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                NativePopupHelper.ShowPopup(title: title,
                    message: message,
                    confirmButtonText: confirmButtonText,
                    confirmButtonColor: "#FC3085",
                    cancelButtonText: cancelButtonText,
                    cancelButtonColor: Colors.Black.ToHex(),
                    onConfirmed: onConfirmedAction);
            });
        }

        /// <summary>
        /// Single-button variant with no confirm callback.
        /// </summary>
        public async Task ShowNativeWarningPopup(string title, string message, string confirmButtonText)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                NativePopupHelper.ShowPopup(title: title,
                message: message,
                confirmButtonText: confirmButtonText,
                confirmButtonColor: Colors.Black.ToHex());
            });
        }

        public Task ShowLoadingPopup()
        {
            // The stack check and the push run in the same main-thread callback, with no await
            // between the check and the start of the push.
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Deduplicate: don't push a new LoadingPopup when one is already
                // presented and not being removed.
                var alreadyShowing = MopupService.Instance.PopupStack
                                                 .OfType<LoadingPopup>()
                                                 .Any(p => !IsLeaving(p));
                // A LoadingPopup that is being removed does not count, so a show that follows a
                // close pushes a fresh one instead of returning while the old one disappears.
                if (alreadyShowing)
                    return;

                await MopupService.Instance.PushAsync(new LoadingPopup());
            });
        }
        
        public async Task CloseLoadingPopup()
        {
            // Closes every LoadingPopup on the stack, not just one.
            try { await ClosePopups<LoadingPopup>(); }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when closing loading popup");
                _diagnosticService.TrackError(ex);
            }
        }

        /// <summary>
        /// Pushes the page as given, with no view model lifecycle calls, unlike ShowPopup.
        /// </summary>
        public async Task ShowSimplePopup(PopupPage popupPage)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await MopupService.Instance.PushAsync(popupPage);
            });
           
        }

        /// <summary>
        /// Shows confirmation popup with customizable actions. 
        /// Note: If cancelAction is not provided, default cancel action (popup dismissal) will be executed.
        /// </summary>
        public async Task ShowConfirmationPopup(
            string title,
            string description,
            string confirmButtonText,
            Func<Task> confirmAction,
            Func<Task> cancelAction = null,
            bool isCritical = false,
            string? cancelButtonText = null)
        {
            try
            {
                // Without an explicit cancel text, the localized "Button.Cancel" resource is used.
                var cancelText = cancelButtonText ?? LocalizedResources.Instance["Button.Cancel"];

                // The view model receives this manager along with both actions; a null
                // cancelAction is passed through unchanged.
                var viewModel = new ConfirmationPopupViewModel(
                    title, 
                    description, 
                    confirmButtonText, 
                    cancelText, 
                    confirmAction, 
                    cancelAction, 
                    isCritical, 
                    this);

                var popup = new ConfirmationPopup(viewModel);
                await ShowSimplePopup(popup);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when showing confirmation popup");
            }
        }

        public async Task ShowSharedAccountSelectionPopup(SharedAccountSelectionParams parameters, bool isScannedFromCamera = false)
        {
            try
            {
                // Resolve the VM from DI. Initialize it with the popup-specific data,
                // then wrap it directly in the Popup.
                var viewModel = _services.GetService<SharedAccountSelectionPopupViewModel>();
                // GetService returns null for an unregistered type; in that case the popup is not
                // shown and the caller gets no exception.
                if (viewModel is null)
                {
                    _logger.LogError("Unable to resolve SharedAccountSelectionPopupViewModel");
                    return;
                }
                // Initialize runs before the duplicate check, so the resolved view model is
                // initialized even when the push is skipped.
                viewModel.Initialize(parameters, isScannedFromCamera);

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Guard against stacking a second instance of the selection popup.
                    if (MopupService.Instance.PopupStack.OfType<SharedAccountSelectionPopup>().Any())
                    {
                        _logger.LogInformation("Shared account selection popup already shown; skipping duplicate push");
                        return;
                    }
                    await MopupService.Instance.PushAsync(new SharedAccountSelectionPopup(viewModel), animate: true);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when showing shared account selection popup");
            }
        }

        /// <summary>
        /// The returned task completes once every matching popup has finished its removal, or has
        /// failed and been logged.
        /// </summary>
        public Task ClosePopups<T>() where T : PopupPage
        {
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // 1) snapshot of all currently open popups of type T
                // Take a snapshot to avoid iterator issues
                var popups = MopupService.Instance.PopupStack.OfType<T>().ToList();

                // 2) Remove them one by one (centralized logic, de-dup, etc.)
                foreach (var popup in popups)
                    await RemoveIfPresentAsync(popup);
            });
        }

        public async Task<string?> ShowSetPasswordPopupAsync(string login)
        {
            // The method awaits this source, not the push, so it returns only once the view model
            // sets a result.
            var completion = new TaskCompletionSource<string?>();
            try
            {
                var viewModel = new SetPasswordPopupViewModel(login, completion, this);
                var popup = new SetPasswordPopup(viewModel);
                await ShowSimplePopup(popup);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when showing set password popup");
                // Setting null when showing fails keeps the await below from waiting forever.
                completion.TrySetResult(null);
            }
            var result = await completion.Task;
            return result;
        }

        /// <summary>
        /// Throws InvalidOperationException when T cannot be resolved. The page's BindingContext
        /// view model gets OnNavigatingTo with the parameter before the push and OnNavigatedTo
        /// after it. A page whose BindingContext is not a ViewModelBase is pushed without either
        /// call.
        /// </summary>
        async Task ShowPopup<T>(object parameter = null) where T : PopupPage
        {
            var toPage = await MainThread.InvokeOnMainThreadAsync(ResolvePopup<T>);
            if (toPage != null)
            {
                var vm = GetPageViewModelBase(toPage);
                if (vm != null)
                {
                    await vm.OnNavigatingTo(parameter);
                }

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await MopupService.Instance.PushAsync(toPage);
                });

                await CallNavigatedTo(toPage);
            }
            else
            {
                throw new InvalidOperationException("Unable to resolve type " + typeof(T).FullName);
            }
        }

        T ResolvePopup<T>() where T : PopupPage
        {
            return _services.GetService<T>();
        }

        Task CallNavigatedTo(PopupPage p)
        {
            var vm = GetPageViewModelBase(p);
            if (vm != null)
                return vm.OnNavigatedTo();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null for a null page or a BindingContext of any other type.
        /// </summary>
        ViewModelBase GetPageViewModelBase(PopupPage p)
        {
            return p?.BindingContext as ViewModelBase;
        }
    }
}
