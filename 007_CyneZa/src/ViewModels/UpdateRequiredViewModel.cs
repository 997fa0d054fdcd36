/*
 * Backs the update-required popup, whose only command opens the app store through AppStoreHelper.
 */
using System.Windows.Input;

namespace CyneZa.ViewModels;

public class UpdateRequiredViewModel : ViewModelBase
{
    public ICommand UpdateCommand { get; private set; }

    public UpdateRequiredViewModel()
    {
        UpdateCommand = new Microsoft.Maui.Controls.Command(async () => await Utils.AppStoreHelper.OpenAppStoreAsync());
    }
}
