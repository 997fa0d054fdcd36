using CyneZa.Models.Workstations;
using Mopups.Pages;

namespace CyneZa.Interfaces.Modules;

public interface IPopUpsManager
{
    Task ShowNativeWarningConfirmationPopup(string title, string message, string confirmButtonText, string cancelButtonText, Action onConfirmedAction);
    Task ShowNativeWarningPopup(string title, string message, string confirmButtonText);
    Task ShowOfflinePasswordPopup(VscWsCredentialsModel vscAuthCredentialsModel);
    Task ShowCopiedToast();
    Task ShowSuccessToast(string text, int displayDuration);
    Task ShowInfoToast(string text, int displayDuration);
    Task CloseAllPopups();
    Task ShowLoadingPopup();
    Task ShowSimplePopup(PopupPage popupPage);
    Task ShowErrorToast(string title, string description, bool canBeClosed, int displayDuration);
    Task ShowConfirmationPopup(
        string title,
        string description,
        string confirmButtonText,
        Func<Task> confirmAction,
        Func<Task>? cancelAction = null,
        bool isCritical = false,
        string? cancelButtonText = null);

    Task CloseLoadingPopup();

    /// <summary>
    /// Shows the dialog asking the user to pick one account from a shared account entry's logins.
    /// </summary>
    /// <param name="parameters">The bundled message + login list.</param>
    /// <param name="isScannedFromCamera">Whether the request was scanned with the camera.</param>
    Task ShowSharedAccountSelectionPopup(SharedAccountSelectionParams parameters, bool isScannedFromCamera = false);

    Task ClosePopups<T>()
        where T : PopupPage;

    /// <summary>
    /// Shows the set password popup for the specified login and returns the entered value, or <c>null</c> if the user cancels.
    /// </summary>
    Task<string?> ShowSetPasswordPopupAsync(string login);
}
