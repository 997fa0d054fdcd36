/*
 * Sets up a QR-only camera scanner page and places its camera view through the base Initialize.
 * The camera's pause, visibility and detection command are bound to view model properties.
 * Appearing turns the scanner on unless AppStateContainer.IsOnSleep is set, and Disappearing turns
 * it off. Size changes move the label just below the scan square.
 */
using BarcodeScanning;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;

namespace CyneZa.Pages.ScannerPages;

public partial class NfcConfigurationScannerPage : BaseScannerPage
{
    public NfcConfigurationScannerPage(NfcConfigurationScannerViewModel viewModel)
    {
        BindingContext = viewModel;

        InitializeComponent();

        CameraView cameraView = new CameraView()
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            BarcodeSymbologies = BarcodeScanning.BarcodeFormats.QRCode,
            VibrationOnDetected = false
        };
        // The converter inverts IsAnalyzing, so scanning pauses whenever the view model is not
        // analyzing.
        cameraView.SetBinding(CameraView.PauseScanningProperty, new Binding(path: "IsAnalyzing", converter: new Converters.InvertBooleanConverter()));
        cameraView.SetBinding(CameraView.IsVisibleProperty, "IsCameraAllowed");
        cameraView.SetBinding(CameraView.OnDetectionFinishedCommandProperty, "ScanResultCommand");

        Initialize(cameraView, grid);

        this.Appearing += ScannerPage_Appearing;
        this.Disappearing += ScannerPage_Disappearing;
        this.PropertyChanged += NfcConfigurationScannerPage_PropertyChanged;
    }

    private void NfcConfigurationScannerPage_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Height" || e.PropertyName == "Width")
        {
            // Width and Height stay -1 until the first layout, so the margin is only computed once
            // real sizes exist.
            if (this.Height != -1 && this.Width != -1)
            {
                // Gives the square 80% of the width. For Width 400 and Height 800 this is 320, and
                // the top margin is 160 + 320 + 40 = 520.
                double cutSquareSize = this.Width * 0.9 - this.Width * 0.1;
                double topMargin = this.Height * 0.2 + cutSquareSize + (this.Height * 0.05);
                label.Margin = new Thickness(40, topMargin, 40, 0);
            }
        }
    }

    private void ScannerPage_Disappearing(object? sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void ScannerPage_Appearing(object? sender, EventArgs e)
    {
        // While AppStateContainer.IsOnSleep is set, appearing leaves the camera off.
        if (!AppStateContainer.IsOnSleep)
            TurnOnScanner();
    }
}
