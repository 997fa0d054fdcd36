#if IOS
using System;
using LocalAuthentication;
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using UIKit;

namespace CyneZa.Utils;

/// <summary>
/// Swaps the element's image for the Face ID symbol, only on Face ID devices. On other devices the
/// element keeps its own image.
/// </summary>
public static class BiometricIcon
{
    // iOS 13+ SF Symbol for the Face ID glyph (no public constant in the .NET
    // bindings). Used only on Face ID devices, so SF Symbols are guaranteed
    // available — no availability dance needed.
    private const string FaceIdSymbol = "faceid";

    /// <summary>
    /// Evaluated once per process. BiometryType is filled in only after CanEvaluatePolicy is
    /// called, and the call's result is ignored because only the type matters.
    /// </summary>
    private static readonly Lazy<bool> IsFaceId = new(() =>
    {
        try
        {
            using var context = new LAContext();
            context.CanEvaluatePolicy(LAPolicy.DeviceOwnerAuthenticationWithBiometrics, out _);
            return context.BiometryType == LABiometryType.FaceId;
        }
        catch (Exception)
        {
            // Any failure counts as not Face ID, so the original image stays.
            return false;
        }
    });

    public static void Apply(Button button, nfloat pointSize)
    {
        if (!IsFaceId.Value)
            return;

        // Clear any image here so the handler attaches our symbol once it is connected.
        button.ImageSource = null;
        // The native view exists only once a handler is attached, so the symbol is set then and
        // again on each handler change.
        button.HandlerChanged += (_, _) =>
        {
            if (button.Handler?.PlatformView is UIButton platformButton &&
                CreateSymbol(pointSize, UIColor.White) is { } symbol)
            {
                platformButton.SetImage(symbol, UIControlState.Normal);
                // The native image was changed behind MAUI's back, so layout must re-measure the
                // button.
                button.InvalidateMeasure();
            }
        };
    }

    public static void Apply(Image image, nfloat pointSize)
    {
        if (!IsFaceId.Value)
            return;

        // Resize the element box to match the rendered symbol and shift it left by the shrink, so the icon's
        // right edge stays fixed and only the empty left side shrinks (the image view aspect-fills it).
        var originalWidth = image.WidthRequest;
        image.WidthRequest = image.HeightRequest = pointSize;
        // An unset WidthRequest is -1, so no margin change is made. For example, width 40 and
        // point size 24 add 16 to the right margin.
        if (originalWidth > 0)
        {
            var margin = image.Margin;
            image.Margin = new Thickness(margin.Left, margin.Top, margin.Right + originalWidth - (double)pointSize, margin.Bottom);
        }
        image.Source = null;
        image.HandlerChanged += (_, _) =>
        {
            if (image.Handler?.PlatformView is UIImageView platformImage &&
                CreateSymbol(pointSize, UIColor.White.ColorWithAlpha(0.4f)) is { } symbol)
            {
                platformImage.ContentMode = UIViewContentMode.ScaleAspectFit;
                platformImage.Image = symbol;
            }
        };
    }

    /// <summary>
    /// Returns null if the system has no symbol by that name. Callers then leave the view
    /// untouched. AlwaysOriginal keeps the tint color from being overridden.
    /// </summary>
    private static UIImage? CreateSymbol(nfloat pointSize, UIColor color)
        => UIImage.GetSystemImage(FaceIdSymbol,
                UIImageSymbolConfiguration.Create(pointSize))
            ?.ApplyTintColor(color, UIImageRenderingMode.AlwaysOriginal);
}
#else
namespace CyneZa.Utils;

/// <summary>
/// Face ID exists only on iOS: elsewhere the element keeps its own image.
/// </summary>
public static class BiometricIcon
{
    public static void Apply(Button button, double pointSize)
    {
    }

    public static void Apply(Image image, double pointSize)
    {
    }
}
#endif
