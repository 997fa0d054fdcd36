using Mopups.Pages;

namespace CyneZa.Popups;

public partial class LoadingPopup : PopupPage
{
    public LoadingPopup()
    {
        InitializeComponent();
    }
}
