/*
 * Draws an endlessly spinning ring as a busy indicator. A dispatcher timer ticks about every 16
 * ms, turns the arc's start angle by 10 degrees and invalidates the canvas, which is roughly 600
 * degrees a second. The paint handler draws a wide blurred arc and then a thinner white arc over
 * it along the same 270-degree path. Loaded and Unloaded set a flag that the timer reads to stop
 * itself, and Loaded restarts the timer only if it has already stopped.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace CyneZa.Controls;

public partial class ProgressActivity : ContentView
{
    static readonly SKColor SecondArcTint = CreateSecondArcTint();

    static SKColor CreateSecondArcTint()
    {
        SKColor.TryParse("#B2319CFF", out var color);
        // The parsed alpha is replaced with 128 whatever the string held.
        return color.WithAlpha(128);
    }

    SKCanvasView _canvas;
    bool _timerActive = true;
    /// <summary>
    /// True while a timer is scheduled. It goes false only once a tick sees the control inactive,
    /// so a reload before that tick reuses the old timer.
    /// </summary>
    bool _timerRunning = true;

    float OvalStartAngle = 90;
    float OvalSweepAngle = 270;

    readonly SKPaint _firstArcPaint = new()
    {
        Style = SKPaintStyle.Stroke,
        Color = SKColors.White.WithAlpha(182),
        StrokeWidth = 19,
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Square
    };

    readonly SKPaint _secondArcPaint = new()
    {
        Style = SKPaintStyle.Stroke,
        Color = SecondArcTint,
        StrokeWidth = 35,
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Round,
        MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 9)
    };

    public ProgressActivity()
    {
        InitializeComponent();

        // Create the SKCanvasView
        _canvas = new SKCanvasView();
        _canvas.PaintSurface += OnCanvasViewPaintSurface;
        Content = _canvas;

        this.Unloaded += OnUnloaded;
        this.Loaded += OnLoaded;

        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(16), OnTimerTick);
    }



    void OnLoaded(object? sender, EventArgs e)
    {
        _timerActive = true;
        _canvas.PaintSurface -= OnCanvasViewPaintSurface;
        // Removing the handler before adding it keeps it attached once, because removing a handler
        // that is not attached does nothing.
        _canvas.PaintSurface += OnCanvasViewPaintSurface;

        if (!_timerRunning)
        {
            _timerRunning = true;
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(16), OnTimerTick);
        }
    }

    void OnUnloaded(object? sender, EventArgs e)
    {
        _timerActive = false;
        if (_canvas is not null)
        {
            _canvas.PaintSurface -= OnCanvasViewPaintSurface;
        }
    }

    bool OnTimerTick()
    {
        // Returning false ends the dispatcher timer. The running flag lets OnLoaded know it must
        // start a new one.
        if (!_timerActive || _canvas is null)
        {
            _timerRunning = false;
            return false;
        }

        OvalStartAngle += 10;
        _canvas.InvalidateSurface();

        return true;
    }

    // Handle the PaintSurface event
    void OnCanvasViewPaintSurface(object? sender, SKPaintSurfaceEventArgs args)
    {
        SKImageInfo info = args.Info;
        SKSurface surface = args.Surface;
        SKCanvas canvas = surface.Canvas;

        canvas.Clear();

        // Approximated square + padding 
        // Draw inside of it
        float x = (info.Width - info.Width * 0.65f) / 2;
        float y = (info.Height - info.Width * 0.65f) / 2;
        float right = x; // left = right
        float bottom = y; // top = bottom
        SKRect rect = new SKRect(x, y, info.Width - right, info.Height - bottom);

        // The constructor stroke widths are overwritten on every paint. A 200-pixel width gives a
        // 130-pixel box, a first stroke of 13 and a glow of 26.
        _firstArcPaint.StrokeWidth = rect.Width / 10;
        _secondArcPaint.StrokeWidth = _firstArcPaint.StrokeWidth * 2;

        //Circle awesome gradient animation
        using (SKPath path = new SKPath())
        {
            path.AddArc(rect, OvalStartAngle, OvalSweepAngle);
            canvas.DrawPath(path, _secondArcPaint);
        }

        //Progressbar paint animation
        using (SKPath path = new SKPath())
        {
            path.AddArc(rect, OvalStartAngle, OvalSweepAngle);
            canvas.DrawPath(path, _firstArcPaint);
        }
    }

}
