/*
 * Dims the whole screen with translucent black but leaves a rounded square window uncovered. The
 * window spans 10% to 90% of the screen width and starts 20% down the screen. Sizes come from the
 * main display in device-independent units, not from dirtyRect.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace CyneZa.Drawable
{
    class ScannerOverlayDrawable : IDrawable
    {
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {

            // Pixels divided by density give device-independent units, which match MAUI layout
            // units.
            float viewHeight = (float)(DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density);
            float viewWidth = (float)(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);

            canvas.FillColor = Color.FromArgb("#70000000");

            float left = viewWidth * 0.1f;
            float right = viewWidth * 0.9f;
            // For example, a width of 400 gives left 40, right 360 and a side of 320.
            float squareSide = right - left;
            float scannerTopY = viewHeight * 0.2f;

            PathF path = new PathF();

            RectF r1 = new RectF(0, 0, viewWidth, viewHeight);
            RectF r2 = new RectF(left, scannerTopY, squareSide, squareSide);

            path.AppendRoundedRectangle(r2, 12, false);
            path.AppendRectangle(r1);

            path.Close();
            // Under even-odd filling, the area inside both the square and the full rectangle is
            // left unfilled, which cuts the window out.
            canvas.FillPath(path, WindingMode.EvenOdd);
        }
    }
}
