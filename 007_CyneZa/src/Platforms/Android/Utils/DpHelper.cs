/*
 * Converts density-independent pixels to pixels using the context's display metrics; for example,
 * 16 dp at density 2.0 gives 32.0 px.
 */
using Android.Content;
using Android.Util;

namespace CyneZa.Platforms.Android.Utils
{
    internal class DpHelper
    {
        public static float DpToPixels(Context context, float valueInDp)
        {
            var metrics = context.Resources.DisplayMetrics;

            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
