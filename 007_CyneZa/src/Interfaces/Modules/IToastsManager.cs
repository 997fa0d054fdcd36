/*
 * Toast contract in which every display duration defaults to 3000. Error toasts come in an
 * awaitable form and a fire-and-forget form, each with an optional description and close button.
 */
namespace CyneZa.Interfaces.Modules;

public interface IToastsManager
{
    Task ShowErrorToastAsync(string title, string description = "", bool canBeClosed = false, int displayDuration = 3000);
    void ShowErrorToast(string title, string description = "", bool canBeClosed = false, int displayDuration = 3000);
    void ShowSuccessToast(string text, int displayDuration = 3000);
    void ShowInfoToast(string text, int displayDuration = 3000);
}
