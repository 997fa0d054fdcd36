/*
 * Swaps in its own section renderer and navigation-bar appearance tracker for the ones the
 * compatibility Shell renderer on iOS would otherwise create.
 */
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Platform;
using UIKit;

namespace CyneZa.Platforms.iOS.Renderers
{
    public class ShellCustomRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.ShellRenderer
    {
        protected override Microsoft.Maui.Controls.Platform.Compatibility.IShellSectionRenderer CreateShellSectionRenderer(Microsoft.Maui.Controls.ShellSection shellSection)
        {
            // Each section gets a new renderer built with this shell renderer, and the section
            // itself is not passed on.
            return new CustomShellSectionRenderer(this);
        }

        protected override Microsoft.Maui.Controls.Platform.Compatibility.IShellNavBarAppearanceTracker CreateNavBarAppearanceTracker()
        {
            // A new tracker replaces the default one for navigation-bar appearance.
            return new NoLineAppearanceTracker();
        }
    }
}
