using Mopups.Pages;

namespace CyneZa.Popups.ToastsViews;

public partial class CopiedToast : PopupPage
{
    public CopiedToast()
    {
        InitializeComponent();

        if (DeviceInfo.Manufacturer == "Xiaomi")
            IsAnimationEnabled = false;
    }
}
