/*
 * Backs the update-required screen; its single command opens the app store through AppStoreHelper.
 */
using CyneZa.Utils;
using System.Windows.Input;


namespace CyneZa.ViewModels
{
    public class UpdateRequiredViewModel : ViewModelBase
    {
        public ICommand UpdateCommand { get; private set; }

        public UpdateRequiredViewModel()
        {
            UpdateCommand = new Command(async () => await AppStoreHelper.OpenAppStoreAsync());
        }
    }
}
