/*
 * Draws a fixed vector path, centred and scaled to the canvas height, with a two-colour linear
 * gradient fill. The path is parsed once per instance and redrawn whenever the SkiaSharp canvas
 * view raises PaintSurface. The canvas view is the Border's only content.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace CyneZa.Drawable
{
    class CheckIconDrawable : Border
    {
        /// <summary>
        /// Parsed once when the instance is created and reused on every repaint.
        /// </summary>
        SKPath path = SKPath.ParseSvgPathData("M4.99997 9.08597L1.70697 5.79297L0.292969 7.20697L4.99997 11.914L14.707 2.20697L13.293 0.792969L4.99997 9.08597Z");

        public CheckIconDrawable()
        {
            SKCanvasView canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnCanvasViewPaintSurface;


            this.Content = canvasView;
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            // Clearing first matters because each repaint draws on the previous frame.
            canvas.Clear();

            path.GetTightBounds(out SKRect bounds);

            // Translate to center and down size it ot the tightest bounds
            canvas.Translate(info.Width / 2, info.Height / 2);
            // Scales the path so that its height fills 1/1.8 of the canvas height. For example,
            // with a 90 px tall canvas and a path 10 units tall, the scale is 90 / 18 = 5, so the
            // path is drawn 50 px tall.
            canvas.Scale(info.Height / (bounds.Height * 1.8f));
            // Transforms apply to points in reverse order: the path's midpoint is first moved to
            // the origin, then scaled, then moved to the canvas centre.
            canvas.Translate(-bounds.MidX, -bounds.MidY);
            using SKPaint paint = new SKPaint();

            SKColor color1;
            SKColor.TryParse("#0E5F93", out color1);
            SKColor color2;
            SKColor.TryParse("#43C7D9", out color2);
            SKColor[] shaderColors = { color1, color2 };

            // The gradient endpoints are given in the same transformed coordinates as the path,
            // not in canvas pixels.
            using var shader = SKShader.CreateLinearGradient(new SKPoint(0, 255), new SKPoint(255, 0), shaderColors, null, SKShaderTileMode.Clamp);
            paint.Shader = shader;

            canvas.DrawPath(path, paint);
        }
    }
}
