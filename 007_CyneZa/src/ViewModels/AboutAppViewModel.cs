/*
 * Exposes one command that takes a URL string from the view and opens it in the system-preferred
 * browser, dispatching the open onto the main thread.
 */
using System.Windows.Input;
using CyneZa.Localization;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.ViewModels
{
    public class AboutAppViewModel : ViewModelBase
    {
        public ICommand LinkCommand { get; private set; }

        public AboutAppViewModel()
        {
            LinkCommand = new Command<string>((url) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                });
            });
        }
    }
}
