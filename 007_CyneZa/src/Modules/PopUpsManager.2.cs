/*
 * Shows and closes popups and toasts on the Mopups popup stack, and runs each push and removal on
 * the main thread. Success, info and copied toasts share one pattern: a call pushes its toast,
 * waits, and then removes every toast of that kind only if no other call for that kind is still
 * waiting. A per-kind counter, changed with Interlocked, tracks the waiting calls. Error toasts
 * skip the counter: each call closes its own toast and every other error toast with the same
 * title, and CloseAllPopups leaves error toasts in place. ShowPopup resolves a page from the
 * service provider and calls its view model's OnNavigatingTo before the push and OnNavigatedTo
 * after it.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace CyneZa.Modules;

#nullable disable
public class PopUpsManager : IPopUpsManager
{
    /// <summary>
    /// Each counter is the number of calls of its kind that have incremented and not yet reached
    /// the decrement in their finally block. All concurrent calls on this instance share these
    /// counters.
    /// </summary>
    int countOfSuccessToasts;
    int countOfInfoToasts;
    int countOfCopiedToasts;
    readonly INavigationService _navigationService;
    readonly IServiceProvider _services;
    readonly ILogger<PopUpsManager> _logger;

    public PopUpsManager(INavigationService navigationService, IServiceProvider services, ILogger<PopUpsManager> logger)
    {
        _navigationService = navigationService;
        _services = services;
        _logger = logger;
    }

    /// <summary>
    /// Pops every page on the stack, error toasts included, with animation. Any exception from the
    /// pop is caught and dropped, so callers get no signal either way.
    /// </summary>
    internal static async Task CloseAll()
    {
        try
        {
            await Mopups.Services.MopupService.Instance.PopAllAsync(true);

        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Removes every page except error toasts. An exception ends the loop, and any pages not yet
    /// visited stay on the stack.
    /// </summary>
    public async Task CloseAllPopups()
    {
        try
        {
            // Walking from the top down keeps the indices below i pointing at the same pages as
            // pages are removed. With three pages, removing index 2 leaves indices 0 and 1
            // unchanged.
            for (int i = Mopups.Services.MopupService.Instance.PopupStack.Count - 1; i >= 0; i--)
            {
                var popupPage = Mopups.Services.MopupService.Instance.PopupStack[i];
                if (popupPage is not Popups.ToastsViews.ErrorToast)
                {
                    await Mopups.Services.MopupService.Instance.RemovePageAsync(popupPage, true);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The credentials model is passed to ShowPopup as the parameter for the page view model's
    /// OnNavigatingTo.
    /// </summary>
    public async Task ShowOfflinePasswordPopup(Models.Workstations.VscWsCredentialsModel vscAuthCredentialsModel)
    {
        await ShowPopup<Popups.OfflinePasswordPopup.OfflinePasswordPopup>(vscAuthCredentialsModel);
    }

    public async Task ShowCopiedToast()
    {
        try
        {
            // The count includes this toast until the finally block, so the check after the delay
            // sees every toast of this kind still waiting. Example: two copies 300 ms apart leave
            // the count at 2 when the first check runs at 1000 ms, so the first toast is closed by
            // the later check.
            Interlocked.Increment(ref countOfCopiedToasts);
            var copiedToast = new Popups.ToastsViews.CopiedToast();
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Mopups.Services.MopupService.Instance.PushAsync(copiedToast, true);
            });

            // Copied toasts always wait a fixed 1000 ms, unlike the success and info toasts, which
            // take their duration from the caller.
            await Task.Delay(1000);

            // If there isn't multiple copied toasts, close it
            if (countOfCopiedToasts == 1)
            {
                try
                {
                    // A toast may already be gone, for example after CloseAll, so only the copied
                    // toasts still on the stack are removed, earlier ones included.
                    await ClosePopups<Popups.ToastsViews.CopiedToast>();
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            // The decrement sits in finally so that a failed push still releases the count.
            // Without it, the counter would never return to 1, and later toasts of this kind would
            // never be closed.
            Interlocked.Decrement(ref countOfCopiedToasts);
        }
    }

    /// <summary>
    /// Follows the copied-toast pattern, with displayDuration in milliseconds. Example: two 3000 ms
    /// calls start at 0 and 1000 ms. At 3000 ms the first check sees 2 and skips the close. At 4000
    /// ms the first call has decremented, so the check sees 1 and removes both toasts.
    /// </summary>
    public async Task ShowSuccessToast(string text, int displayDuration)
    {
        try
        {
            Interlocked.Increment(ref countOfSuccessToasts);
            var successToast = new Popups.ToastsViews.SuccessToast(text);

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Mopups.Services.MopupService.Instance.PushAsync(successToast, true);
            });

            await Task.Delay(displayDuration);

            // If there isn't multiple success toasts, close it
            if (countOfSuccessToasts == 1)
            {
                try
                {
                    await ClosePopups<Popups.ToastsViews.SuccessToast>();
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

    /// <summary>
    /// Uses the same counter pattern as the success toast, with its own counter, so info and
    /// success toasts never hold each other open.
    /// </summary>
    public async Task ShowInfoToast(string text, int displayDuration)
    {
        try
        {
            Interlocked.Increment(ref countOfInfoToasts);
            var infoToast = new Popups.ToastsViews.InfoToast(text);

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Mopups.Services.MopupService.Instance.PushAsync(infoToast, true);
            });

            await Task.Delay(displayDuration);

            // If there isn't multiple info toasts, close it
            if (countOfInfoToasts == 1)
            {
                try
                {
                    await ClosePopups<Popups.ToastsViews.InfoToast>();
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
    /// A push failure is logged and not rethrown, and the delay and close still run. canBeClosed is
    /// only handed to the toast; the timed close below runs whatever its value.
    /// </summary>
    public async Task ShowErrorToast(string title, string description, bool canBeClosed, int displayDuration)
    {
        var errorToast = new Popups.ToastsViews.ErrorToast(title, description, canBeClosed);

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                await Mopups.Services.MopupService.Instance.PushAsync(errorToast, true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception when showing error toast: {Title}", title);
            }
        });

        await Task.Delay(displayDuration);

        try
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The toast may already be gone, for example closed by a CloseAll call or by
                // another call with the same title, so it is removed only if it is still on the
                // stack.
                if (Mopups.Services.MopupService.Instance.PopupStack.Contains(errorToast))
                {
                    await Mopups.Services.MopupService.Instance.RemovePageAsync(errorToast, true);
                }

                var toRemove = Mopups.Services.MopupService.Instance.PopupStack.OfType<Popups.ToastsViews.ErrorToast>().Where(et => et.Title == title).ToList();

                // The list is rebuilt from the stack after each removal, so the loop ends only
                // when no error toast with this title remains.
                while (toRemove.Count > 0)
                {
                    var firstErrorToast = toRemove.First();

                    await Mopups.Services.MopupService.Instance.RemovePageAsync(firstErrorToast, true);

                    toRemove = Mopups.Services.MopupService.Instance.PopupStack.OfType<Popups.ToastsViews.ErrorToast>().Where(et => et.Title == title).ToList();
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception when closing error toast: {Title}", title);
        }
    }

    /// <summary>
    /// onConfirmedAction is passed to the native popup helper; the cancel button gets no action
    /// here.
    /// </summary>
    public async Task ShowNativeWarningConfirmationPopup(string title, string message, string confirmButtonText, string cancelButtonText, Action onConfirmedAction)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            NativePopupHelper.ShowPopup(title, message, confirmButtonText, "#FC3085", cancelButtonText, Colors.Black.ToHex(), onConfirmedAction);
        });
    }

    public async Task ShowNativeWarningPopup(string title, string message, string confirmButtonText)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            NativePopupHelper.ShowPopup(title, message, confirmButtonText, Colors.Black.ToHex());
        });
    }

    /// <summary>
    /// Returns without pushing when a loading popup is already on the stack, so repeated show calls
    /// leave a single one.
    /// </summary>
    public async Task ShowLoadingPopup()
    {
        // Check if already shows
        if (Mopups.Services.MopupService.Instance.PopupStack.OfType<Popups.LoadingPopup>().Any())
        {
            return;
        }

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Mopups.Services.MopupService.Instance.PushAsync(new Popups.LoadingPopup(), true);
        });
    }

    /// <summary>
    /// Removes every loading popup found, each through its own main-thread call.
    /// </summary>
    public async Task CloseLoadingPopup()
    {
        var popups = Mopups.Services.MopupService.Instance.PopupStack.OfType<Popups.LoadingPopup>().ToList();

        foreach (var loadingPopup in popups)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Mopups.Services.MopupService.Instance.RemovePageAsync(loadingPopup, true);
            });
        }
    }

    /// <summary>
    /// Pushes a page the caller built; unlike ShowPopup, it calls no view model navigation methods.
    /// </summary>
    public async Task ShowSimplePopup(Mopups.Pages.PopupPage popupPage)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Mopups.Services.MopupService.Instance.PushAsync(popupPage, true);
        });
    }

    /// <summary>
    /// cancelButtonText falls back to the localized Button.Cancel string. The view model receives
    /// this manager. Exceptions are logged and not rethrown, so the returned task completes
    /// normally either way.
    /// </summary>
    public async Task ShowConfirmationPopup(
        string title,
        string description,
        string confirmButtonText,
        Func<Task> confirmAction,
        Func<Task> cancelAction = null, bool isCritical = false, string cancelButtonText = null)
    {
        try
        {
            var cancelText = cancelButtonText ?? LocalizedResources.Instance["Button.Cancel"];
            var popupViewModel = new Popups.ConfirmationPopup.ConfirmationPopupViewModel(title, description, confirmButtonText, cancelText, confirmAction, cancelAction, isCritical, this);
            var popup = new Popups.ConfirmationPopup.ConfirmationPopup(popupViewModel);

            await this.ShowSimplePopup(popup);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception when showing confirmation popup");
        }
    }

    /// <summary>
    /// The view model comes from the service provider and is initialized before the popup is built
    /// with it. When it cannot be resolved, only an error is logged.
    /// </summary>
    public async Task ShowSharedAccountSelectionPopup(Models.Workstations.SharedAccountSelectionParams parameters, bool isScannedFromCamera = false)
    {
        try
        {
            // Prevent multiple sheets: only one per app instance
            var stack = Mopups.Services.MopupService.Instance.PopupStack.OfType<Popups.SharedAccountSelectionPopup.SharedAccountSelectionPopup>();
            if (stack.Any())
            {
                _logger.LogInformation("Shared account selection popup already shown; skipping duplicate push");
                return;
            }

            var popupViewModel = _services.GetService<Popups.SharedAccountSelectionPopup.SharedAccountSelectionPopupViewModel>();
            if (popupViewModel != null)
            {
                popupViewModel.Initialize(parameters, isScannedFromCamera);
                var popup = new Popups.SharedAccountSelectionPopup.SharedAccountSelectionPopup(popupViewModel);
                await this.ShowSimplePopup(popup);
            }
            else
            {
                _logger.LogError("Unable to resolve SharedAccountSelectionPopupViewModel");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception when showing shared account selection popup");
        }
    }

    /// <summary>
    /// The matching pages are copied to a list before any removal, so the loop does not enumerate
    /// the stack while it changes. OfType also matches subclasses of T.
    /// </summary>
    public async Task ClosePopups<T>() where T : Mopups.Pages.PopupPage
    {
        var popups = Mopups.Services.MopupService.Instance.PopupStack.OfType<T>().ToList();
        foreach (var popup in popups)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Mopups.Services.MopupService.Instance.RemovePageAsync(popup, true);
            });
        }
    }

    /// <summary>
    /// The string comes from the completion source handed to the view model, and the returned task
    /// finishes only when that source is set. If showing the popup throws, the result is set to
    /// null at once.
    /// </summary>
    public async Task<string> ShowSetPasswordPopupAsync(string login)
    {
        var completion = new TaskCompletionSource<string>();

        try
        {
            var viewModel = new CyneZa.Popups.SetPasswordPopup.SetPasswordPopupViewModel(login, completion, this);
            var popup = new CyneZa.Popups.SetPasswordPopup.SetPasswordPopup(viewModel);
            await ShowSimplePopup(popup);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception when showing set password popup");
            completion.TrySetResult(null);
        }
        var result = await completion.Task;
        return result;
    }
    /// <summary>
    /// Throws InvalidOperationException when T cannot be resolved. The view model's OnNavigatingTo
    /// is awaited before the push, and OnNavigatedTo after the push has finished.
    /// </summary>
    async Task ShowPopup<T>(object parameter = null) where T : Mopups.Pages.PopupPage
    {
        // Resolution happens inside the main-thread call, so the page's constructor runs on the
        // main thread.
        T toPage = await MainThread.InvokeOnMainThreadAsync(ResolvePopup<T>);

        if (toPage is not null)
        {
            var pageViewModel = GetPageViewModelBase(toPage);

            if (pageViewModel is not null)
            {
                await pageViewModel.OnNavigatingTo(parameter);
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Mopups.Services.MopupService.Instance.PushAsync(toPage, true);
            });

            await CallNavigatedTo(toPage);
        }
        else
        {
            throw new InvalidOperationException($"Unable to resolve type {typeof(T).FullName}");
        }
    }

    /// <summary>
    /// Returns null when T is not registered, and ShowPopup turns that null into its exception.
    /// </summary>
    T ResolvePopup<T>() where T : Mopups.Pages.PopupPage
    {
        return _services.GetService<T>();
    }

    /// <summary>
    /// Returns a completed task when the page has no ViewModelBase binding context.
    /// </summary>
    Task CallNavigatedTo(Mopups.Pages.PopupPage p)
    {
        var pageViewModelBase = GetPageViewModelBase(p);

        if (pageViewModelBase is not null)
        {
            return pageViewModelBase.OnNavigatedTo();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Gives null for a null page or for a binding context that is not a ViewModelBase.
    /// </summary>
    ViewModels.ViewModelBase GetPageViewModelBase(Mopups.Pages.PopupPage p)
    {
        return p?.BindingContext as ViewModels.ViewModelBase;
    }
}
