/*
 * Draws a circular countdown ring for an OTP entry with SkiaSharp. Setting OtpEntry, directly or
 * through the bindable property's change callback, computes how many degrees one second covers
 * from the entry's Period and subscribes to its PropertyChanged. Each EndTime change is sent to
 * the main thread, where UpdateProgress recomputes the arc angles and invalidates the canvas. The
 * paint handler then draws a faint full circle and the gradient arc over it.
 */
using CyneZa.ViewModels.OtpViewModels;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.ComponentModel;

namespace CyneZa.Controls;

public partial class OtpEndTimeControl
{
    public static readonly BindableProperty OtpEntryProperty = BindableProperty.Create(nameof(OtpEntry), typeof(OtpViewModel), typeof(OtpEndTimeControl), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnOtpViewModelPropertyChanged);
    public OtpViewModel OtpEntry
    {
        get => (OtpViewModel)GetValue(OtpEntryProperty);
        set
        {
            SetValue(OtpEntryProperty, value);

            // Degrees per second of the period, for example Period 30 gives 12.
            ovalStep = 360/value.Period;
            value.PropertyChanged += Value_PropertyChanged;
        }
    }

    SKCanvasView canvas;
    float ovalSweepAngle;
    float ovalStartAngle = 270f;
    float ovalStep;
    SKPaint strokeArcPaint = new SKPaint()
    {
        Style = SKPaintStyle.Stroke,
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Round,
    };
    SKPaint fillCirclePaint = new SKPaint()
    {
        Style = SKPaintStyle.StrokeAndFill,
        StrokeWidth = 12,
        Color = SKColors.Black.WithAlpha(26),
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Round
    };

    public OtpEndTimeControl()
    {
        InitializeComponent();

        canvas = new SKCanvasView();
        canvas.PaintSurface += OnCanvasViewPaintSurface;
        Content = canvas;
    }

    public bool UpdateProgress()
    {
        // With Period 30 and EndTime 20, the start angle is 12 * 10 - 89.99 = 30.01. C# % keeps
        // the sign, so at EndTime 30 the start stays at -89.99, which is the top of the circle.
        ovalStartAngle = (ovalStep * (OtpEntry.Period - OtpEntry.EndTime) - 89.99f) % 360;
        // The arc always ends near 265 degrees, so it shrinks from its start edge. At EndTime 20
        // the sweep is 265 - 30.01 = 234.99, and at EndTime 30 it is 354.99, nearly a full ring.
        ovalSweepAngle = (265 - ovalStartAngle) % 360;

        canvas.InvalidateSurface();
        return true;
    }

    public void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        SKImageInfo info = args.Info;
        SKSurface surface = args.Surface;
        SKCanvas canvas = surface.Canvas;

        canvas.Clear();

        // The ring box is a centered square 70% of the view width. For a 200-pixel width, x is 30
        // and the square is 140 pixels wide.
        float x = (info.Width - info.Width * 0.7f) / 2;
        float y = (info.Height - info.Width * 0.7f) / 2;
        float right = x;
        float bottom = y;
        SKRect rect = new SKRect(x, y, info.Width - right, info.Height - bottom);
        float strokeWidth = rect.Width / 9;

        using (SKPath path = new SKPath())
        {
            // The stroke width is recomputed on each paint so the ring scales with the view. A
            // 140-pixel square gives about 15.6.
            fillCirclePaint.StrokeWidth = strokeWidth;
            path.AddArc(rect, 0, 360);
            canvas.DrawPath(path, fillCirclePaint);
        }
        using (SKPath path = new SKPath())
        {
            strokeArcPaint.StrokeWidth = strokeWidth;

            SKColor.TryParse("#43C7D9", out SKColor startColor);
            SKColor.TryParse("#0E5F93", out SKColor endColor);

            SKColor[] colors = new SKColor[2] { startColor, endColor };

            // The gradient uses fixed pixel coordinates, not the ring box, so its spread does not
            // scale with the view size.
            SKShader shader = SKShader.CreateLinearGradient(new SKPoint(0, 255),
                                                            new SKPoint(255, 0),
                                                            colors, (float[])null, SKShaderTileMode.Clamp);
            SKShader oldShader = strokeArcPaint.Shader;
            strokeArcPaint.Shader = shader;
            // A new shader is assigned on every paint, and the one it replaces is disposed so
            // native shader objects do not pile up.
            oldShader?.Dispose();

            path.AddArc(rect, ovalStartAngle, ovalSweepAngle);
            canvas.DrawPath(path, strokeArcPaint);
        }
    }

    static void OnOtpViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is OtpEndTimeControl control && newValue is OtpViewModel viewModel)
        {
            control.OtpEntry = viewModel;
        }
    }

    private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is OtpViewModel otpVM && e.PropertyName is nameof(otpVM.EndTime))
        {
		    // PropertyChanged may be raised off the UI thread, so the redraw is sent to the main
		    // thread.
		    MainThread.BeginInvokeOnMainThread(() => { UpdateProgress(); });
        }
    }

}
