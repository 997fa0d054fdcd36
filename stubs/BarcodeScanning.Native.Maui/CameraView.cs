// Stand-in for the BarcodeScanning.Native.Maui package (not served here): the camera preview
// that detects barcodes. There is no camera here: the phone host stand-in hands the text of a QR
// code to Detect, which reports it through OnDetectionFinishedCommand the way a detection does,
// only while the camera is enabled and scanning is not paused.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace BarcodeScanning
{
    public class CameraView : View
    {
        public static readonly BindableProperty CameraEnabledProperty =
            BindableProperty.Create(nameof(CameraEnabled), typeof(bool), typeof(CameraView), false);

        public static readonly BindableProperty PauseScanningProperty =
            BindableProperty.Create(nameof(PauseScanning), typeof(bool), typeof(CameraView), false);

        public static readonly BindableProperty BarcodeSymbologiesProperty =
            BindableProperty.Create(nameof(BarcodeSymbologies), typeof(BarcodeFormats), typeof(CameraView), BarcodeFormats.QRCode);

        public static readonly BindableProperty VibrationOnDetectedProperty =
            BindableProperty.Create(nameof(VibrationOnDetected), typeof(bool), typeof(CameraView), true);

        public static readonly BindableProperty OnDetectionFinishedCommandProperty =
            BindableProperty.Create(nameof(OnDetectionFinishedCommand), typeof(ICommand), typeof(CameraView));

        public bool CameraEnabled
        {
            get => (bool)GetValue(CameraEnabledProperty);
            set => SetValue(CameraEnabledProperty, value);
        }

        public bool PauseScanning
        {
            get => (bool)GetValue(PauseScanningProperty);
            set => SetValue(PauseScanningProperty, value);
        }

        public BarcodeFormats BarcodeSymbologies
        {
            get => (BarcodeFormats)GetValue(BarcodeSymbologiesProperty);
            set => SetValue(BarcodeSymbologiesProperty, value);
        }

        public bool VibrationOnDetected
        {
            get => (bool)GetValue(VibrationOnDetectedProperty);
            set => SetValue(VibrationOnDetectedProperty, value);
        }

        public ICommand OnDetectionFinishedCommand
        {
            get => (ICommand)GetValue(OnDetectionFinishedCommandProperty);
            set => SetValue(OnDetectionFinishedCommandProperty, value);
        }

        /// <summary>
        /// Stand-in for the camera seeing a QR code with this text. Returns false when the view
        /// would not have seen it: camera off, scanning paused, QR codes not looked for, or no
        /// command to report to.
        /// </summary>
        public bool Detect(string text)
        {
            if (!CameraEnabled || PauseScanning || !BarcodeSymbologies.HasFlag(BarcodeFormats.QRCode))
                return false;

            IReadOnlySet<BarcodeResult> results = new HashSet<BarcodeResult>
            {
                new BarcodeResult { DisplayValue = text }
            };

            var command = OnDetectionFinishedCommand;
            if (command is null || !command.CanExecute(results))
                return false;

            command.Execute(results);
            return true;
        }
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; init; }
    }

    [Flags]
    public enum BarcodeFormats
    {
        QRCode = 1
    }
}
