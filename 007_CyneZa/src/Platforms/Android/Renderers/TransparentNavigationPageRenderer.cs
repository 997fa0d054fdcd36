/*
 * Lays out a navigation page on Android so that every child except the toolbar is stretched over
 * the full bounds. Flags on TransparentNavigationPage decide whether this custom pass runs after
 * the base layout.
 */
using Android.Content;
using CyneZa.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using AView = Android.Views.View;

namespace CyneZa.Platforms.Android.Renderers
{
    public class TransparentNavigationPageRenderer : NavigationPageRenderer
    {
        public TransparentNavigationPageRenderer(Context context)
            : base(context)
        {
        }

        IPageController PageController => Element;
        TransparentNavigationPage CustomNavigationPage => Element as TransparentNavigationPage;
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // IgnoreLayoutChange is set before the base layout runs and is cleared only when the
            // custom pass proceeds. If IgnoreChange is true, the flag stays set.
            CustomNavigationPage.IgnoreLayoutChange = true;
            base.OnLayout(changed, l, t, r, b);
            if (!CustomNavigationPage.IgnoreChange)
            {
                CustomNavigationPage.IgnoreLayoutChange = false;

                var height = b - t;

                // Pixel bounds are converted to device-independent units for ContainerArea. For
                // example, a width of 1080 px at density 3 gives 360.
                PageController.ContainerArea = new Rect(0, 0, Context.FromPixels(r - l), Context.FromPixels(height));
                for (int i = 0; i < ChildCount; i++)
                {
                    AView child = GetChildAt(i);
                    if (!(child is AndroidX.AppCompat.Widget.Toolbar))
                    {
                        // Non-toolbar children are laid out from 0,0 to r,b, so they start at the
                        // top of the page instead of below the toolbar.
                        child.Layout(0, 0, r, b);
                    }
                }
            }
        }
    }
}
