using Android.Content;
using Android.Widget;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Platforms.Android.Utils
{
    /// <summary>
    /// Stops font-glyph icon loads that can only fail, on Android.
    ///
    /// An icon rendered under the context of an Activity that has already been destroyed
    /// cannot load its drawable. Skipping the load when that context's Activity is destroyed
    /// is safe: no later render can succeed against it either.
    /// </summary>
    internal class DestroyedActivityFontImageSourceGuard : FontImageSourceService
    {
        private readonly ILogger _logger;

        public DestroyedActivityFontImageSourceGuard(IFontManager fontManager, ILoggerFactory loggerFactory)
            : base(fontManager, loggerFactory?.CreateLogger<FontImageSourceService>())
        {
            // Its own category, separate from the base service's logger, so skipped loads can be
            // filtered.
            _logger = loggerFactory?.CreateLogger("FontIconGuard");
        }

        public override Task<IImageSourceServiceResult<global::Android.Graphics.Drawables.Drawable>> GetDrawableAsync(
            IImageSource imageSource, Context context, CancellationToken cancellationToken = default)
        {
            if (IsDoomed(context, nameof(GetDrawableAsync)))
            {
                // A null result, the same as if no drawable had been produced; nothing is thrown.
                return Task.FromResult((IImageSourceServiceResult<global::Android.Graphics.Drawables.Drawable>)null);
            }

            return base.GetDrawableAsync(imageSource, context, cancellationToken);
        }

        public override Task<IImageSourceServiceResult> LoadDrawableAsync(
            IImageSource imageSource, ImageView imageView, CancellationToken cancellationToken = default)
        {
            if (IsDoomed(imageView?.Context, nameof(LoadDrawableAsync)))
            {
                return Task.FromResult((IImageSourceServiceResult)null);
            }

            return base.LoadDrawableAsync(imageSource, imageView, cancellationToken);
        }

        private bool IsDoomed(Context context, string entryPoint)
        {
            try
            {
                var activity = LifecycleDiagnostics.FindActivity(context);
                // A context with no Activity behind it, such as the application context, is never
                // blocked.
                if (activity == null || !activity.IsDestroyed)
                {
                    return false;
                }

                // Throttled because a control left over from an old Activity can trigger this on
                // every render.
                if (RepeatingFailureLogThrottle.ShouldLog())
                {
                    _logger?.LogWarning("{EntryPoint} skipped: its Activity is destroyed ({Activity}), so the load would fail. " +
                        "A control from a previous Activity is still being rendered.", entryPoint, LifecycleDiagnostics.Describe(activity));
                }
                return true;
            }
            catch
            {
                // Diagnostics and the guard are best-effort; a failure here must never swallow
                // a load from a live context.
                return false;
            }
        }
    }
}
