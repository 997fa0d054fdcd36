/*
 * Exposes a command that takes a URL string and opens it in the system browser, dispatching the
 * call onto the main thread.
 */
using Microsoft.Maui.ApplicationModel;
using System.Windows.Input;

namespace CyneZa.ViewModels;

public class AboutAppViewModel : ViewModelBase
{
    #region Properties

    public ICommand LinkCommand { get; private set; }

    #endregion

    public AboutAppViewModel()
    {
        LinkCommand = new Command<string>((url) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Browser.OpenAsync(url);
            });
        });
    }
}
