// Stand-in for the SkiaSharp.Views.Maui.Controls and SkiaSharp.Views.Maui.Core packages (not
// served here): a view that raises PaintSurface with a SkiaSharp surface to draw on. No screen
// exists here, so InvalidateSurface draws into an off-screen raster surface of the view's size
// (nothing is drawn while the view has no size yet).
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public SKCanvasView()
        {
            // A platform canvas is redrawn whenever it gets a new size.
            SizeChanged += (_, _) => InvalidateSurface();
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)Width, (int)Height);
            if (info.Width <= 0 || info.Height <= 0 || PaintSurface is null)
                return;

            using var surface = SKSurface.Create(info);
            PaintSurface(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
