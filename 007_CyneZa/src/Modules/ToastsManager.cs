/*
 * Forwards each toast request unchanged to the pop-up manager. Descriptions default to empty, and
 * durations default to 3000.
 */
using CyneZa.Interfaces.Modules;
using System.Threading.Tasks;

namespace CyneZa.Modules
{
    public class ToastsManager : IToastsManager
    {
        readonly IPopUpsManager _popUpsManager;

        public ToastsManager(IPopUpsManager popUpsManager)
        {
            _popUpsManager = popUpsManager;
        }

        /// <summary>
        /// The pop-up manager's returned task is not awaited, so the caller continues while the
        /// toast is showing.
        /// </summary>
        public void ShowErrorToast(string title, string description = "", bool canBeClosed = false, int displayDuration = 3000)
        {
            _popUpsManager.ShowErrorToast(title, description, canBeClosed, displayDuration);
        }

        /// <summary>
        /// Returns the pop-up manager's task directly, so callers can await the toast's completion.
        /// </summary>
        public Task ShowErrorToastAsync(string title, string description = "", bool canBeClosed = false, int displayDuration = 3000)
        {
            return _popUpsManager.ShowErrorToast(title, description, canBeClosed, displayDuration);
        }

        public void ShowSuccessToast(string text, int displayDuration = 3000)
        {
            _popUpsManager.ShowSuccessToast(text, displayDuration);
        }

        public void ShowInfoToast(string text, int displayDuration = 3000)
        {
            _popUpsManager.ShowInfoToast(text, displayDuration);
        }
    }
}
