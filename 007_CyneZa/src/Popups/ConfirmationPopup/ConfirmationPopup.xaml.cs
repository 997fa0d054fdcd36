using Microsoft.Maui.Devices;
using Mopups.Pages;
using System;
#if IOS
using UIKit;
#endif

namespace CyneZa.Popups.ConfirmationPopup;

public partial class ConfirmationPopup : PopupPage
{
	public ConfirmationPopup(ConfirmationPopupViewModel viewModel)
	{
		InitializeComponent();
        BindingContext = viewModel;
        this.Loaded += ConfirmationPopup_Loaded;
        if (DeviceInfo.Manufacturer == "Xiaomi")
        {
            IsAnimationEnabled = false;
        }
    }

    private void ConfirmationPopup_Loaded(object sender, EventArgs e)
    {
        double nfloatResize = 0;
#if IOS
        nfloatResize += UIApplication.SharedApplication.KeyWindow?.SafeAreaInsets.Bottom ?? 0;
#endif
        stackLayout.Margin = new Microsoft.Maui.Thickness(0, 0, 0, nfloatResize);
    }
}
