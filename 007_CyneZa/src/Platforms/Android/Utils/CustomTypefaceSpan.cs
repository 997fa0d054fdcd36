/*
 * Applies a font loaded from the app's assets to spanned text. The span sets the typeface on both
 * the draw and the measure paint, so text is measured in the same font it is drawn in. Typefaces
 * come from a static cache keyed by asset name, so each asset is loaded once. A null name or an
 * asset that fails to load leaves the paint's typeface unchanged.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using System.Collections.Generic;

namespace CyneZa.Platforms.Android.Utils
{
    /// <summary>
    /// Applies a font asset to text through a span.
    /// </summary>
    public class CustomTypefaceSpan : TypefaceSpan
    {
        private readonly string font;
        private readonly Context context;

        public CustomTypefaceSpan(string font, Context context) : base(font)
        {
            this.font = font;
            this.context = context;
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            CustomFontHelper.SetCustomFont(ds, font, context);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            CustomFontHelper.SetCustomFont(paint, font, context);
        }
    }

    public class CustomFontHelper
    {
        public static void SetCustomFont(Paint paint, string font, Context context)
        {
            if (font == null)
            {
                return;
            }

            var typeface = FontCache.Get(font, context);

            if (typeface != null)
            {
                paint.SetTypeface(typeface);
            }
        }
    }

    public class FontCache
    {
        private static Dictionary<string, Typeface> fontCache = new Dictionary<string, Typeface>();

        public static Typeface Get(string name, Context context)
        {
            // A name that is not cached leaves tf null, which triggers the load below.
            fontCache.TryGetValue(name, out Typeface tf);

            if (tf == null)
            {
                try
                {
                    tf = Typeface.CreateFromAsset(context.Assets, name);
                }
                catch (System.Exception)
                {
                    // Failed loads are not cached, so the same missing asset is tried again on
                    // every call.
                    return null;
                }

                fontCache.Add(name, tf);
            }

            return tf;
        }
    }
}
