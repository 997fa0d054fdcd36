using BarcodeScanning;
using CyneZa.Converters;
using CyneZa.Popups.ToastsViews;
using CyneZa.ViewModels.ScannerViewModels;
using Mopups.Pages;
using Mopups.Services;

namespace CyneZa.Controls;

public abstract class BaseScannerPage : ContentPage
{
    private CameraView _scanner;
    private Grid _grid;
    private bool _scannerRequested;

    protected void Initialize(CameraView cameraView, Grid grid)
    {
        _scanner = cameraView;
        _grid = grid;
    }

    public virtual void TurnOnScanner()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            _scannerRequested = true;
#if IOS
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
#else
            // The stand-in camera needs no permission.
            var cameraStatus = PermissionStatus.Granted;
#endif
            if (cameraStatus != PermissionStatus.Granted || !_scannerRequested)
                return;

            if (_scanner.Handler is null && Handler is not null)
            {
                _grid.Children.Remove(_scanner);

                var newScanner = new CameraView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    BarcodeSymbologies = BarcodeFormats.QRCode,
                    VibrationOnDetected = false
                };
                newScanner.SetBinding(
                    CameraView.PauseScanningProperty,
                    new Binding(nameof(ScannerViewModelBase.IsAnalyzing), converter: new InvertBooleanConverter())
                );
                newScanner.SetBinding(
                    CameraView.OnDetectionFinishedCommandProperty,
                    new Binding(nameof(ScannerViewModelBase.ScanResultCommand))
                );

                _scanner = null;
                _scanner = newScanner;
            }
            _scanner.IsVisible = true;

            if (!_grid.Children.Contains(_scanner))
                _grid.Children.Insert(0, _scanner);


            if (!MopupService.Instance.PopupStack.Any(p => !IsToast(p)))
            {
                _scanner.CameraEnabled = true;
            }
        });
    }
    internal static bool IsToast(PopupPage popup) 
        => popup is ErrorToast
            or SuccessToast
            or InfoToast 
            or CopiedToast;

    public virtual void TurnOffScanner()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _scannerRequested = false;
            try
            {
                _scanner.CameraEnabled = false;
                _scanner.IsVisible = false;
            }
            catch (Exception) { }
        });
    }
}
