/*
 * Runs a camera scanner page for adding OTP entries. It hands the XAML scanner and grid to the
 * base page, turns scanning on when the page appears and off when it disappears, and places the
 * stack layout below the scan area whenever the page is resized.
 */
using CyneZa.Controls;
using CyneZa.Behaviors;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;

namespace CyneZa.Pages.ScannerPages;

public partial class OtpScannerPage : BaseScannerPage
{
    public OtpScannerPage(OtpScannerViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();

        // This must come after InitializeComponent, which creates scanner and grid.
        Initialize(scanner, grid);

        Appearing += AddOtpByScannerPage_Appearing;
        Disappearing += AddOtpByScannerPage_Disappearing;
        PropertyChanged += OtpScannerPage_PropertyChanged;
    }

    private void OtpScannerPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
        {
            // A size of -1 means the page is not laid out yet.
            if (Height != -1 && Width != -1)
            {
                // This works out to 0.8 of the width. For example, with Width 400 and Height 800,
                // the scanner is 320 and the top margin is 160+320+40=520.
                var scannerSize = (Width * 0.9) - (Width * 0.1);
                var topMargin = (Height * 0.2) + scannerSize + (Height * 0.05);
                stackLayout.Margin = new Thickness(40, topMargin, 40, 0);
            }
        }
    }

    private void AddOtpByScannerPage_Disappearing(object sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void AddOtpByScannerPage_Appearing(object sender, EventArgs e)
    {
        // On Android the scanner starts even while the app is marked as sleeping.
        if (DeviceInfo.Platform == DevicePlatform.Android || !AppStateContainer.IsOnSleep)
        {
            TurnOnScanner();
        }
    }
}
