/*
 * Binds the view model, registers the scanner and grid with the base page, moves content below the
 * scan area on resize, and toggles the scanner as the page appears and disappears.
 */
using CyneZa.Utils;

namespace CyneZa.Pages.ScannerPages;

public partial class OtpScannerPage : global::CyneZa.Controls.BaseScannerPage
{
public OtpScannerPage (global::CyneZa.ViewModels.ScannerViewModels.OtpScannerViewModel viewModel)
{
BindingContext = viewModel;
InitializeComponent();
Initialize(scanner, grid);

Appearing += AddOtpByScannerPage_Appearing;
Disappearing += AddOtpByScannerPage_Disappearing;

PropertyChanged += OtpScannerPage_PropertyChanged;
}

private void OtpScannerPage_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
{
if(e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
{
// A size of -1 means the page is not yet measured.
if (Height != -1 && Width != -1)
{
double width = (this.Width * 0.9) - (this.Width * 0.1);
// Top margin is 80% of width plus 25% of height: width 400, height 800 gives 320 + 200 = 520.
double rectTop = (Height * 0.2 + width) + Height * 0.05;
stackLayout.Margin = new Thickness(40, rectTop, 40, 0);
}
}
}

private void AddOtpByScannerPage_Disappearing(object sender, EventArgs e)
{
TurnOffScanner();
}

private void AddOtpByScannerPage_Appearing(object sender, EventArgs e)
{
// Off Android, the scanner stays off while the app is asleep.
if (DeviceInfo.Platform == DevicePlatform.Android || !AppStateContainer.IsOnSleep)
TurnOnScanner();
}
}
