using System.Windows.Input;
using BarcodeScanning;
using CyneZa.Localization;

namespace CyneZa.Controls;

/// <summary>
/// The main scanner tab's content: the camera, the overlay around the scan frame and the hint.
/// It is built once the camera may be used and the page turns the camera on and off through it.
/// </summary>
public class ScanerPageContent : ContentView, IDisposable
{
    public static readonly BindableProperty AnalyzingProperty =
        BindableProperty.Create(nameof(Analyzing), typeof(bool), typeof(ScanerPageContent), false,
            propertyChanged: (b, _, n) => ((ScanerPageContent)b)._camera.PauseScanning = !(bool)n);

    public static readonly BindableProperty CameraAllowedProperty =
        BindableProperty.Create(nameof(CameraAllowed), typeof(bool), typeof(ScanerPageContent), false);

    public static readonly BindableProperty ScanResultCommandProperty =
        BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ScanerPageContent), null,
            propertyChanged: (b, _, n) => ((ScanerPageContent)b)._camera.OnDetectionFinishedCommand = (ICommand)n);

    readonly CameraView _camera;

    public ScanerPageContent()
    {
        _camera = new CameraView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BarcodeSymbologies = BarcodeFormats.QRCode,
            VibrationOnDetected = false,
            PauseScanning = true
        };

        Application.Current.Resources.TryGetValue("ScannerOverlayDrawable", out var overlay);

        Content = new Grid
        {
            Children =
            {
                _camera,
                new GraphicsView { Drawable = overlay as IDrawable },
                new Label
                {
                    Margin = new Thickness(24, 0, 24, 80),
                    FontFamily = "Montserrat",
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = LocalizedResources.Instance["Label.MainScannerPage.Content"],
                    TextColor = Colors.White,
                    VerticalOptions = LayoutOptions.End
                }
            }
        };
    }

    public bool Analyzing
    {
        get => (bool)GetValue(AnalyzingProperty);
        set => SetValue(AnalyzingProperty, value);
    }

    public bool CameraAllowed
    {
        get => (bool)GetValue(CameraAllowedProperty);
        set => SetValue(CameraAllowedProperty, value);
    }

    public ICommand ScanResultCommand
    {
        get => (ICommand)GetValue(ScanResultCommandProperty);
        set => SetValue(ScanResultCommandProperty, value);
    }

    /// <summary>The camera runs only while the user allows it.</summary>
    public void SetCameraEnabled(bool enabled)
    {
        _camera.CameraEnabled = enabled && CameraAllowed;
        _camera.IsVisible = enabled;
    }

    public void Dispose()
    {
        _camera.CameraEnabled = false;
        _camera.Handler?.DisconnectHandler();
    }
}
