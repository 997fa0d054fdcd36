/*
 * Finds the MAUI context for an element. It first checks the element's own handler, then each
 * ancestor up to the application, and can fall back to the application's own context.
 */
namespace CyneZa.Utils;

public static class MauiExtensions
{
    public static IMauiContext? FindMauiContext(this Element element, bool fallbackToAppMauiContext = true)
    {
        if (element is IElement ielement && ielement.Handler?.MauiContext != null)
            return ielement.Handler.MauiContext;

        foreach (var parent in GetParentsPath(element))
        {
            if (parent is IElement parentElement && parentElement.Handler?.MauiContext != null)
                return parentElement.Handler.MauiContext;
        }

        if (!fallbackToAppMauiContext)
            return null;

        if (Application.Current is not Application currentApp)
            return null;

        // Fallback is switched off here, so this nested lookup cannot recurse a second time.
        return currentApp.FindMauiContext(fallbackToAppMauiContext: false);
    }

    /// <summary>
    /// Yields ancestors through RealParent, excluding the element itself. It stops before the first
    /// parent that is null or the application, so the application is never yielded.
    /// </summary>
    internal static IEnumerable<Element> GetParentsPath(this Element self)
    {
        Element? current = self;

        while (!IsApplicationOrNull(current.RealParent))
        {
            current = current.RealParent!;
            yield return current;
        }
    }

    internal static bool IsApplicationOrNull(object? element)
    {
        return element is null || element is IApplication;
    }
}
